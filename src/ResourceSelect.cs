/*
 * Sets up a named integer slider from 0 to a maximum with a step and a starting value, shows the
 * name and maximum in child texts, and moves the slider one step up or down on button calls.
 */
using UnityEngine;
using UnityEngine.UI;

public class ResourceSelect : MonoBehaviour
{
    private SliderBar _sliderBar;

    private void Awake()
    {
        _sliderBar = transform.Find("sliderInt").GetComponent<SliderBar>();
    }

    public void ShowResourceSelect(string name, int max, int step, int current = 0)
    {
        _sliderBar.MaxValue = max;
        _sliderBar.MinValue = 0;
        _sliderBar.CurrentValue = current;
        _sliderBar.Step = step;

        transform.Find("txtName").GetComponent<Text>().text = name;
        transform.Find("txtMax").GetComponent<Text>().text = max.ToString();
    }

    public void Plus()
    {
        _sliderBar.StepUp();
    }

    public void Minus()
    {
        _sliderBar.StepDown();
    }
}
