/*
 * Plays a sprite flipbook on this object's Image component. Show activates the object and starts
 * the cycle, Update picks the frame from global time, and Hide or disabling stops it.
 */
using UnityEngine;
using UnityEngine.UI;

public class Animation : MonoBehaviour
{
    public float FramesPerSecond = 10f;
    public Sprite[] frames;

    private int _index;             //!< 当前帧
    private bool _animating;        //!<进行中? 

    public void Awake()
    {
        _index = 0;
        _animating = false;
    }

    void Start()
    {
    }

    void Update()
    {
        if (_animating && frames != null)
        {
            // The frame follows Time.time, not the time since Show. With 10 fps, Time.time 2.35
            // and 4 frames, the index is 23 % 4 = 3.
            int index = (int)(Time.time * FramesPerSecond) % frames.Length;
            // The sprite is assigned only when the computed frame changes.
            if (_index != index)
            {
                _index = index;
                transform.GetComponent<Image>().sprite = frames[_index];
            }
        }
    }

    public void OnDisable()
    {
        _animating = false;
    }

    public void Show()
    {
        gameObject.SetActive(true);
        _index = 0;
        _animating = true;
    }

    public void Hide()
    {
        _animating = false;
        gameObject.SetActive(false);
    }
}
