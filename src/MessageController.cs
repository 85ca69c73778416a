/*
 * Types a message into a UI Text one character at a time, then calls back. ShowMessage resets
 * state and after a delay sets Showing; Update then grows a fractional length by ShowSpeed
 * characters per second, at most one character per frame, and a click speeds it up. A marker
 * colours the character after it, and a bar pauses about a second and then clears the text. Once
 * the whole message is typed, the callback and optional parent hide run after the given time.
 */
using UnityEngine;
using UnityEngine.UI;
using System;

[RequireComponent(typeof(Text))]
public class MessageController : MonoBehaviour
{
    private string _message;
    private float _showLength;
    private Text _text;

    private Action _callback;
    private float _time;
    private bool _hideParent;

    private bool _reseting = false;
    private float _resetTimer = 0;
    /// <summary>
    /// Characters per second: 20 for each new message, 50 after a click.
    /// </summary>
    private float ShowSpeed = 20;

    public bool Showing { get; private set; }

    void Awake()
    {
        _text = GetComponent<Text>();
        Showing = false;
    }

    void Update()
    {
        if (_reseting)
        {
            _resetTimer += Time.deltaTime;
            // Typing waits during the first second; after that the text is cleared and typing
            // resumes in the same frame.
            if (_resetTimer > 1)
            {
                _text.text = string.Empty;
                _reseting = false;
            }
            else
            {
                return;
            }
        }
        if (Showing)
        {
            if (Input.GetMouseButtonDown(0))
            {
                ShowSpeed = 50;
            }
            int oldLength = (int)_showLength;
            _showLength += ShowSpeed * Time.deltaTime;
            int newLength = (int)_showLength;
            // Caps progress at one character per frame; e.g. a jump from 3.2 to 5.1 is set back to
            // 4, so no character or marker is skipped.
            if (newLength - oldLength > 1)
            {
                newLength = oldLength + 1;
                _showLength = newLength;
            }
            // Reached one frame after the last character, since the length must pass the message
            // length.
            if (newLength > _message.Length)
            {
                Showing = false;
                Invoke("_invokeCallback", _time);
            }
            else if (newLength > oldLength)
            {
                // The length counts from one, so the character just reached sits at newLength - 1.
                string s = _message[newLength - 1].ToString();
                if (s == "*" || s == "$" || s == "#")
                {
                    string color = "white";
                    if (s == "*") color = "lime";
                    if (s == "#") color = "orange";
                    if (s == "$") color = "red";
                    // Wraps the character after the marker in a rich-text colour tag and moves the
                    // length past it, so the marker itself never shows.
                    s = "<color=" + color + ">" + _message[newLength] + "</color>";
                    _showLength += 1;
                }
                // A bar is never shown; it starts the pause handled at the top of Update.
                if (s == "|")
                {
                    _reseting = true;
                    _resetTimer = 0;
                }
                else
                {
                    _text.text += s;
                }
            }
        }
    }

    private void _invokeCallback()
    {
        if (_callback != null)
        {
            _callback();
        }
        // Needs a parent transform whenever hideParent is set.
        if (_hideParent) transform.parent.gameObject.SetActive(false);
    }

    public void ShowMessage(string message, Action callback = null, float time = 0, float delay = 0, bool hideParent = false)
    {
        // Cancels the pending callback and start of an earlier message, and stops its typing, so
        // neither goes on for this one.
        CancelInvoke();
        Showing = false;
        _text.text = string.Empty;
        _message = message;
        _showLength = 0;

        _callback = callback;
        _time = time;
        _hideParent = hideParent;

        ShowSpeed = 20;

        // With no message nothing is typed, and the callback runs after delay instead of after
        // time.
        if (string.IsNullOrEmpty(message))
        {
            Invoke("_invokeCallback", delay);
        }
        else
        {
            Invoke("_startShow", delay);
        }
    }

    private void _startShow()
    {
        Showing = true;
    }
}
