using UnityEngine;
using UnityEngine.UI;
using System;

public class MessageBox : MonoBehaviour
{
    public static MessageBox Current = null;

    public GameObject Background;
    public Text TextBox;
    public Color TextColor;

    private Action _callback;

    const float SCALE_TIME = 0.6f;

    void Awake()
    {
        // The last MessageBox to wake becomes Current, so only one should exist at a time.
        Current = this;
        if (Background == null)
            Background = gameObject;
        if (TextBox == null)
            TextBox = GetComponentInChildren<Text>();
        // Starts hidden; Show activates it.
        gameObject.SetActive(false);
    }

    void OnDestroy()
    {
        Current = null;
    }

    public void Show(string message, float time = 0, Action callback = null)
    {
        gameObject.SetActive(true);
        transform.localPosition = Vector3.zero;
        _callback = callback;
        TextBox.text = message;
        TextBox.color = TextColor;

        // Stops any running scale tween and resets the scale, so a second Show during the pop-in
        // starts again from zero.
        iTweenHelper.StopiTween(Background);
        Background.transform.localScale = Vector3.one;
        iTweenHelper.ScaleFrom(Background, Vector3.zero, SCALE_TIME, 0, false, iTween.EaseType.easeOutCubic);

        // A time of 0.01 or less keeps the box open until Hide is called. Otherwise the countdown
        // also covers the scale time; for example time 2 closes the box after 2.6 s. An earlier
        // message's countdown is dropped, so it cannot close this one.
        CancelInvoke("_shown");
        if (time > 0.01f)
            Invoke("_shown", time + SCALE_TIME);
    }

    void _shown()
    {
        // Closed before the callback, so a box that the callback shows stays open.
        gameObject.SetActive(false);
        if (_callback != null)
            _callback();
    }

    public void Hide()
    {
        // Cancels a pending auto-close, so its callback never runs.
        CancelInvoke();
        gameObject.SetActive(false);
    }
}
