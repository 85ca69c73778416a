/*
 * Keeps an integer clamped to Min..Max that the child Add and Sub buttons change, and writes it to
 * this object's Text every frame. Optional OnAdd and OnSub hooks can veto a step.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Game;

public class CounterController : MonoBehaviour
{
    public int Min = 0;
    public int Max = 100;
    private int _value;

    public int CurrentValue { get { return _value; } set { _value = GameMath.Clamp(value, Min, Max); } }

    public Func<bool> OnAdd { get; set; }
    public Func<bool> OnSub { get; set; }

    void Start()
    {
        transform.Find("Add").GetComponent<Button>().onClick.AddListener(_add);
        transform.Find("Sub").GetComponent<Button>().onClick.AddListener(_sub);
    }

    void Update()
    {
        GetComponent<Text>().text = CurrentValue.ToString();
    }

    void _add()
    {
        // A null hook allows the step and a hook returning false blocks it. A step past Max or Min
        // is clamped back by the setter.
        if (OnAdd == null || OnAdd())
            CurrentValue++;
    }

    void _sub()
    {
        if (OnSub == null || OnSub())
            CurrentValue--;
    }
}
