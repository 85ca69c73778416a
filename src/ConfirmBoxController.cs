using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using System;

/// <summary>
/// Modal yes/no or text-input dialog; the box destroys itself on either answer, so each instance is
/// used once.
/// </summary>
public class ConfirmBoxController : MonoBehaviour
{
    private Action<string> _inputCallback;
    private Action _yesCallback;
    private Action _noCallback;

    private GameObject _input;
    private Button _yesBtn;
    private Button _noBtn;

    /// <summary>
    /// Input starts hidden so a plain Show dialog has no text field unless NeedInput is set later.
    /// </summary>
    private void Awake()
    {
        _yesBtn = transform.Find("Yes").GetComponent<Button>();
        _noBtn = transform.Find("No").GetComponent<Button>();
        _yesBtn.onClick.AddListener(_yes);
        _noBtn.onClick.AddListener(_no);
        _input = transform.Find("Input").gameObject;
        NeedInput = false;
    }

    private void Update()
    {
        // With MustInput, Yes stays disabled until the field has text, so the input callback never
        // gets an empty string from a click.
        if (MustInput && _input.activeSelf)
        {
            _yesBtn.interactable = !string.IsNullOrEmpty(InputText);
        }
        else
        {
            _yesBtn.interactable = true;
        }
    }

    public void Show(string message, Action yesCallback, Action noCallback = null)
    {
        transform.Find("Message").GetComponent<Text>().text = message;
        // The image sprite is replaced only when one was assigned before Show; otherwise the
        // prefab's sprite stays.
        if (Image != null)
        {
            transform.Find("Image").GetComponent<Image>().sprite = Image;
        }

        _yesCallback = yesCallback;
        _noCallback = noCallback;

        iTweenHelper.ScaleFrom(gameObject, Vector3.zero, 0.6f);
        gameObject.PlaySound("Sound/Enter");
    }

    public void Input(string message, Action<string> inputCallback)
    {
        transform.Find("Message").GetComponent<Text>().text = message;
        _inputCallback = inputCallback;
        NeedInput = true;
        MustInput = true;

        iTweenHelper.ScaleFrom(gameObject, Vector3.zero, 0.6f);
        gameObject.PlaySound("Sound/Enter");
    }

    private void _yes()
    {
        // Disabling first stops a second click before the destroy takes effect at frame end from
        // running the callbacks twice.
        _yesBtn.interactable = false;
        DestroyObject(gameObject);
        if (_yesCallback != null)
        {
            _yesCallback();
        }

        // Both callbacks run if both were set; InputText is still readable because the destroy is
        // deferred to frame end.
        if (_inputCallback != null)
        {
            _inputCallback(InputText);
        }
    }

    private void _no()
    {
        _noBtn.interactable = false;
        DestroyObject(gameObject);

        if (_noCallback != null)
        {
            _noCallback();
        }
    }

    public string InputText
    {
        get
        {
            // Hidden input reads as empty, so the input callback gets an empty string when no
            // field is shown.
            return _input.activeSelf ? _input.GetComponent<InputField>().text : string.Empty;
        }
    }

    public bool NeedInput
    {
        set
        {
            _input.SetActive(value);
        }
    }

    public string Placeholder
    {
        set
        {
            transform.Find("Input/Placeholder").GetComponent<Text>().text = value;
        }
    }

    public bool MustInput { get; set; }

    public Sprite Image { get; set; }
}
