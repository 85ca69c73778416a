/*
 * Wraps a Unity Slider whose positions are whole steps, mapping each to an integer value by
 * multiplying by Step. User moves go through ChangeValue, which rounds up, caps at MaxValue and
 * lets an optional ValueChange callback replace the result; StepUp and StepDown clamp to the
 * range.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class SliderBar : MonoBehaviour
{
    public int MinValue = 0;

    public int MaxValue = 100;

    public int Step = 1;

    public object Data;

    private Slider _slider;
    private Text _txtCurrent;
    private int _currentValue;

    public Func<SliderBar, int, int, int> ValueChange;

    public int CurrentValue
    {
        get { return _currentValue; }
        set
        {
            _currentValue = value;
            // Step must not be zero; e.g. value 25 with Step 10 puts the slider at 2.5.
            _slider.value = (float)_currentValue / Step;
        }
    }

    public void Awake()
    {
        _slider = transform.GetComponent<Slider>();
        _txtCurrent = transform.Find("txtCurrent").GetComponent<Text>();
    }

    void Start()
    {
        // The slider range is set only here, so MinValue or MaxValue changed after Start don't
        // reach it.
        _slider.maxValue = (float)MaxValue / Step;
        _slider.minValue = (float)MinValue / Step;
        _txtCurrent.text = _currentValue.ToString();
        _slider.onValueChanged.AddListener(ChangeValue);
    }

    public void ChangeValue(float scrollValue)
    {
        var oldValue = CurrentValue;
        // Rounds up to a whole step; e.g. position 2.3 with Step 10 gives 30, capped at MaxValue.
        var newValue = (int)Math.Min(Math.Ceiling(scrollValue) * Step, MaxValue);
        if (ValueChange != null)
        {
            // The callback gets the old and proposed values and its return becomes the stored
            // value.
            CurrentValue = ValueChange(this, oldValue, newValue);
        }
        else
        {
            CurrentValue = newValue;
        }
        _txtCurrent.text = CurrentValue.ToString();
    }

    public void StepUp()
    {
        CurrentValue = Mathf.Clamp(CurrentValue + Step, MinValue, MaxValue);
    }

    public void StepDown()
    {
        CurrentValue = Mathf.Clamp(CurrentValue - Step, MinValue, MaxValue);
    }
}
