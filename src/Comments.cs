/*
 * Shows a message at a given position with a scale-in tween, and destroys itself on the next left
 * mouse release.
 */
using UnityEngine;
using UnityEngine.UI;

public class Comments : MonoBehaviour
{
	private void Update()
	{
		if (Input.GetMouseButtonUp(0))
		{
			Destroy(gameObject);
		}
	}

	public void Spawn(Vector3 position, string message)
	{
		transform.localPosition = position;
		transform.Find("Text").GetComponent<Text>().text = message;
		iTweenHelper.ScaleFrom(gameObject, Vector3.zero, 0.3f, 0f, false, iTween.EaseType.easeOutCubic);
	}
}
