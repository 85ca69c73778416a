/*
 * Shows a centred message with a title and a confirm button. The button starts disabled and is
 * switched on by an action passed to ObneLix.Invoke. Clicking it runs an optional callback, then
 * destroys the panel.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class NotificationController : MonoBehaviour
{
	private Button confirm;
	private Action _callback;

	private void Awake()
	{
		confirm = transform.Find("Confirm").GetComponent<Button>();
		confirm.onClick.AddListener(Close);
		confirm.interactable = false;
	}

	public void Show(string title, string content, Action callback = null)
	{
		_callback = callback;
		ObneLix.Invoke(this, () => confirm.interactable = true, 2, false);
		transform.localPosition = Vector2.zero;
		transform.Find("Title").GetComponent<Text>().text = title;
		// Each vertical bar in the content becomes a line break.
		content = content.Replace("|", "\n");
		transform.Find("Content").GetComponent<Text>().text = content;
		iTweenHelper.ScaleFrom(gameObject, Vector3.zero, 0.6f, 0f, false, iTween.EaseType.easeOutCubic);
	}

	private void Close()
	{
		// A null callback is skipped.
		if (_callback != null) _callback();
		Destroy(gameObject);
	}
}
