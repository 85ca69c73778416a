using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System;

using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;

using Object = UnityEngine.Object;

public static class ObneLix
{
	private const bool USE_CACHE = true;

	public static void ClearCache()
	{
		_objectCache.Clear();
		Resources.UnloadUnusedAssets();
		System.GC.Collect();
	}

	static Dictionary<string, object> _objectCache = new Dictionary<string,object>();

	/// <summary>
	/// The cache flag is ignored here; every call goes straight to Resources.Load.
	/// </summary>
	public static T Load<T>( string name, bool userCache = USE_CACHE) where T : Object
	{
        return Resources.Load<T>(name);
	}

	public static T LoadAny<T>(bool useCache, params string[] names) where T : Object
	{
		T result = null;
		foreach(string name in names)
		{
			result = ObneLix.Load<T>(name, useCache);
			if (result != null)
			{
				break;
			}
		}
		return result;
	}

	public static T[] LoadAll<T>( string name, bool userCache = USE_CACHE) where T : Object
	{
		// The cache key is the lower-cased name and the asset type, so names differing only in
		// case share one entry, and one name loaded as two types keeps two; a hit returns the
		// cached value even when userCache is false.
		string cacheKey = name.ToLower() + "|" + typeof(T).FullName;
		if (_objectCache.ContainsKey(cacheKey))
		{
			return _objectCache[cacheKey] as T[];
		}

		T[] result = Resources.LoadAll<T>(name);
		if (userCache)
		{
			// Dictionary.Add throws if the key already exists.
			_objectCache.Add(cacheKey, result);
		}
		return result;
	}

	public static string LoadText( string name ,bool userCache = false)
	{
		string lowerName = name.ToLower();
		if (_objectCache.ContainsKey(lowerName))
		{
			return _objectCache[lowerName] as string;
		}

		TextAsset textAsset = Resources.Load(name, typeof(TextAsset)) as TextAsset;
		// Throws if no TextAsset exists under the name.
		string result = textAsset.text;
		if (userCache)
		{
			_objectCache.Add(lowerName, result);
		}

		return result;
	}

	public static T Instantiate<T>(string name, bool useCache = USE_CACHE) where T: Object
	{
		T obj = ObneLix.Load<T>(name, useCache);
		if (obj == null)
		{
			return null;
		}

        return Object.Instantiate<T>(obj);
	}

	public static T Instantiate<T>(string name, Transform parent, bool useCache = USE_CACHE) where T : Object
	{
		T obj = ObneLix.Instantiate<T>(name, useCache);
		// Parenting keeps local values (worldPositionStays false) and then zeroes the local
		// position.
		if ( obj != null && obj is GameObject && parent != null)
		{
			Transform objTransform = (obj as GameObject).transform;
			objTransform.SetParent(parent, false);
			objTransform.localPosition = Vector3.zero;
		}

		return obj;
	}

    public static T Instantiate<T>(string name, Transform parent, Vector3 position, bool isLocal = false, bool useCache = USE_CACHE) where T : Object
	{
		T obj = ObneLix.Instantiate<T>(name, parent, useCache);
		if ( obj != null && obj is GameObject)
		{
			Transform objTransform = (obj as GameObject).transform;
			if (isLocal)
			{
				objTransform.localPosition = position;
			}
			else
			{
				objTransform.position = position;
			}

		}
		return obj;
	}

	public static Coroutine Invoke(this MonoBehaviour monoBehaviour, Action action, float time, bool ignoreTimeScale = false)
	{
		return monoBehaviour.StartCoroutine(InvokeImpl(action, time, ignoreTimeScale));
	}

	private static IEnumerator InvokeImpl(Action action, float time, bool ignoreTimeScale)
	{
		if (ignoreTimeScale)
		{
			yield return new WaitForSecondsRealtime(time);
		}
		else
		{
			yield return new WaitForSeconds(time);
		}
		action();
	}

	public static void Exchange(this Transform transform1, Transform transform2)
	{

		Vector3 pos = transform1.position;
		Quaternion rotation = transform1.rotation;
		Vector3 scale = transform1.localScale;

		transform1.position = transform2.position;
		transform1.rotation = transform2.rotation;
		transform1.localScale = transform2.localScale;

		transform2.position = pos;
		transform2.rotation = rotation;
		transform2.localScale = scale;
	}

	public static void ClearChildren(this Transform transform)
	{
		if ( transform != null)
		{
			foreach(Transform child in transform)
			{			
				if (child != null)
				{
					// Destroy is deferred, so the children are still counted until the end of the
					// frame.
					GameObject.DestroyObject(child.gameObject);
				}

			}
		}
	}

	public static T GetChildComponent<T>(this Transform transform,string childName) where T : Object
	{
		Transform child = transform.Find(childName);
		return child.GetComponent<T>();
	}

	public static void ToggleActive(this GameObject obj)
	{
		obj.SetActive(!obj.activeSelf);
	}

	public static void SetActiveWithChildren(this GameObject gameObject,  bool active, bool includeSelf = true)
	{
		for( int i = 0; i < gameObject.transform.childCount; i++)
		{
			(gameObject.transform.GetChild(i).gameObject).SetActive(active);
		}		

		if (includeSelf)
		{
			gameObject.SetActive(active);
		}
	}
		

	public static void AddEventTrigger(this GameObject gameObject, UnityAction action, EventTriggerType triggerType, bool clearOldTriggers = true)
	{
		EventTrigger evTrigger = gameObject.GetComponent<EventTrigger>();
		if (evTrigger == null)
		{
			evTrigger = gameObject.AddComponent<EventTrigger>();
		}

		EventTrigger.TriggerEvent evEvent = new EventTrigger.TriggerEvent();
		evEvent.AddListener((eventData) => action() );

		EventTrigger.Entry entry = new EventTrigger.Entry
		{
			callback = evEvent,
			eventID = triggerType,
		};

		if ( clearOldTriggers)
		{
			evTrigger.triggers.Clear();
		}

		evTrigger.triggers.Add(entry);
	}

	public static Color HtmlColor(this string str)
	{
		Color color = Color.white;
		ColorUtility.TryParseHtmlString(str, out color);
		return color;
	}

	public static Vector3 GetLocalPostionInCanvas(this RectTransform rect)
	{
		Vector3 postion = Vector3.zero;
		for( Transform  t = rect.transform; t != null && t.GetComponent<Canvas>() == null ; t = t.transform.parent)
		{
			postion += t.localPosition;
		}
		return postion;
	}

	public static void GenerateListView<T>(this ScrollRect scrollview, IEnumerable<T> dataList, float rowSpan, float colSpan, Action<Transform, T> itemFunc)
	{		 
		Transform content = scrollview.content.transform;
		Rect contentRect = scrollview.content.rect;

		// The first child is the template row; it must exist, is hidden, and is kept, while every
		// other active child is removed and rebuilt.
		Transform child = content.GetChild(0);
		Vector2 childStartPos = child.localPosition;
		Vector2 itemSize = child.GetComponent<RectTransform>().sizeDelta;	

		child.gameObject.SetActive(false);

		foreach(Transform t in content)
		{
			if (t.gameObject.activeSelf)
			{
				GameObject.DestroyObject(t.gameObject);
			}
		}
		int count = dataList.Count();

		float itemWidthAndSpan = itemSize.x + colSpan;
		float itemHeightAndSpan = itemSize.y + rowSpan;

		// Items per row are clamped to 1..99; e.g. a 500 wide content with 100 wide items and 20
		// gap gives 500/120 = 4.16, so 4 per row.
		int itemPerRow = (int)Mathf.Clamp(contentRect.width / itemWidthAndSpan, 1, 99);

		Vector2 newPos;
		for( int i = 0; i < count; i++)
		{
			int row = i / itemPerRow;
			int col = i % itemPerRow;
			T t = dataList.ElementAt(i);
			Transform clone = Transform.Instantiate(child, content);

			newPos = new Vector2(childStartPos.x + col * itemWidthAndSpan, childStartPos.y - row * itemHeightAndSpan);
			clone.localPosition = newPos;
			itemFunc(clone, t);
			clone.gameObject.SetActive(true);
		}

		Vector2 size = scrollview.content.sizeDelta;
		// Rows are rounded up; e.g. 9 items at 4 per row give 3 rows, so height is 3 * (itemHeight
		// + rowSpan) + rowSpan.
		size.y = (count / itemPerRow + (count % itemPerRow > 0 ? 1 : 0)) * itemHeightAndSpan + rowSpan;
		scrollview .content.sizeDelta = size;
	}
	
	public static bool GetScreenPosition(Vector3 hookPoint, Camera uiCam, out Vector3 worldPos)
	{

		// The hook point goes through Camera.main's viewport into the UI camera; true only when it
		// lies inside the screen.
		Vector3 viewPoint = Camera.main.WorldToViewportPoint(hookPoint);		

		worldPos = uiCam.ViewportToWorldPoint(viewPoint);

		return ( viewPoint.x >= 0 && viewPoint.x <=1 && viewPoint.y >= 0 && viewPoint.y <= 1);
	}

	public static void PlaySound(this GameObject go, string soundName, float volScale = 1)
	{
		AudioClip clip = ObneLix.Load<AudioClip>(soundName, ObneLix.USE_CACHE);

		if (clip == null)
		{
			Debug.LogWarning( "No Sound Found as Name: " + soundName + " Nothing will be played!");
		}

		PlaySound(go, clip, volScale);
	}

	public static void PlaySound(this GameObject go, AudioClip audio, float volScale = 1)
	{
		if ( audio != null)
		{
			AudioSource source = go.GetComponent<AudioSource>();

			if ( source == null)
			{
				source = go.AddComponent<AudioSource>();
			}

			source.PlayOneShot(audio, volScale);

		}
	}

	public static AudioSource LoadSound(this GameObject go, string soundName, bool loop, float vol = 1)
	{
		AudioClip clip = ObneLix.Load<AudioClip>(soundName, ObneLix.USE_CACHE);
		if (clip == null)
		{
			Debug.LogWarning("No Sound Found as Name: " + soundName + " Nothing will be played!");
		}

		return LoadSound(go, clip, loop, vol);
	}

	public static AudioSource LoadSound(this GameObject go, AudioClip audio, bool loop, float vol = 1)
	{
		AudioSource source = go.AddComponent<AudioSource>();
		source.clip = audio;
		source.loop = loop;
		source.volume = vol;
		source.playOnAwake= false;
		return source;
	}
		
	public static void ToggleGlobalAudio(bool on = true)
	{
		if ( !on && !AudioListener.pause)
		{
			AudioListener.pause = true;
		}
		else if (on && AudioListener.pause)
		{
			AudioListener.pause = false;
		}

	}

    public static void SetGlobalAudioVolumn(float vol = 1)
    {
        AudioListener.volume = vol;
    }


    /// <summary>
    /// Guard against re-entry; it is set and cleared within one call, so it only blocks calls made
    /// from inside the callback.
    /// </summary>
    private static bool _cameraCentering = false; 
	public static void CenterViewOnPoint(this Camera camera, Vector3 position, float lerpSpeed = 0, Action callback = null)
	{
		if (_cameraCentering)
		{
			return;
		}

		_cameraCentering = true;

		// Centering works on the ground plane y = 0: the screen centre ray hits it and the camera
		// moves horizontally by the offset.
		Plane plane = new Plane( Vector3.up, Vector3.zero);
		Vector3 cameraMiddle = new Vector3(0.5f, 0.5f, 0);

        Ray ray = camera.ViewportPointToRay(cameraMiddle);

		float pointToRayDistance;
		
		
		if (plane.Raycast(ray, out pointToRayDistance))
		{
			Vector3 cameraPoint = ray.GetPoint(pointToRayDistance);			// 屏幕点位置对应在场景中的坐标
			Vector3 offsetPosition = position - cameraPoint;
			offsetPosition.y = 0;

			// Zero or near-zero speed snaps; otherwise each call moves only a fraction (deltaTime
			// * speed) of the way, so it must be called every frame to converge.
			if (lerpSpeed < 0.001f)
			{
				camera.transform.position += offsetPosition;
			}
			else
			{
				 camera.transform.position = Vector3.Lerp(camera.transform.position, camera.transform.position + offsetPosition, Time.deltaTime * lerpSpeed);
			}
			_cameraCentering = false;
			if ( callback != null)
			{
				callback();
			}
		}
		else
		{
			_cameraCentering = false;
			if ( callback != null)
			{
				callback();
			}
		}
	}

	public static bool JudgeLeftOrRight(Vector3 position)
	{
		// Slightly more than half (0.51) counts as left.
		return Camera.main.WorldToViewportPoint(position).x < 0.51f;
	}
}
