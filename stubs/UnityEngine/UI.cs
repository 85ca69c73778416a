// Stand-in of the Unity engine, for running the game's scripts without Unity: UI components, events and the event system.
// The components hold their values; nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        internal readonly List<Delegate> listeners = new List<Delegate>();
        public void RemoveAllListeners() { listeners.Clear(); }

        /// <summary>Runs each listener in order; an exception goes to the caller, as in Unity.</summary>
        internal void Run(Action<Delegate> call)
        {
            foreach (var listener in listeners.ToList()) call(listener);
        }
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { Run(d => ((UnityAction)d)()); }
    }

    public abstract class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void Invoke(T0 arg0) { Run(d => ((UnityAction<T0>)d)(arg0)); }
    }
}

namespace UnityEngine.EventSystems
{
    public class BaseEventData { }

    public enum EventTriggerType { PointerDown = 2 }

    public class EventSystem : MonoBehaviour
    {
        static EventSystem _current;

        /// <summary>The scene's event system: a blank one, made on first look-up.</summary>
        public static EventSystem current
        {
            get
            {
                if (_current == null) _current = new GameObject("EventSystem").AddComponent<EventSystem>();
                return _current;
            }
        }

        /// <summary>The object of the button last clicked (by its onClick.Invoke()), as a click selects it.</summary>
        public GameObject currentSelectedGameObject { get; internal set; }
    }

    public class EventTrigger : MonoBehaviour
    {
        public class TriggerEvent : UnityEvent<BaseEventData> { }

        public class Entry
        {
            public EventTriggerType eventID;
            public TriggerEvent callback = new TriggerEvent();
        }

        public List<Entry> triggers { get; private set; } = new List<Entry>();

        internal override void OnCloned()
        {
            base.OnCloned();
            triggers = new List<Entry>();
        }
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        public Color color { get; set; } = Color.white;
        public void SetVerticesDirty() { }
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite { get; set; }
        public float fillAmount { get; set; } = 1;
        public void SetNativeSize() { }
    }

    public class Selectable : MonoBehaviour
    {
        public bool interactable { get; set; } = true;
    }

    public class Button : Selectable
    {
        /// <summary>Invoke plays a click: the button's object becomes the selected one, then the listeners run.</summary>
        public class ButtonClickedEvent : UnityEvent
        {
            internal Button button;
            public new void Invoke()
            {
                EventSystems.EventSystem.current.currentSelectedGameObject = button.gameObject;
                base.Invoke();
            }
        }

        public Button() { onClick = new ButtonClickedEvent { button = this }; }
        public ButtonClickedEvent onClick { get; private set; }
        internal override void OnCloned() { base.OnCloned(); onClick = new ButtonClickedEvent { button = this }; }
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool> { }
        bool _isOn;
        public ToggleEvent onValueChanged { get; private set; } = new ToggleEvent();

        /// <summary>A change runs the listeners.</summary>
        public bool isOn
        {
            get { return _isOn; }
            set { if (_isOn == value) return; _isOn = value; onValueChanged.Invoke(value); }
        }

        internal override void OnCloned() { base.OnCloned(); onValueChanged = new ToggleEvent(); }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        float _value;
        public SliderEvent onValueChanged { get; private set; } = new SliderEvent();
        public float minValue { get; set; }
        public float maxValue { get; set; } = 1;

        /// <summary>Kept between minValue and maxValue; a change runs the listeners.</summary>
        public float value
        {
            get { return _value; }
            set
            {
                float v = Mathf.Clamp(value, minValue, maxValue);
                if (_value == v) return;
                _value = v;
                onValueChanged.Invoke(v);
            }
        }

        internal override void OnCloned() { base.OnCloned(); onValueChanged = new SliderEvent(); }
    }

    public class InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string> { }
        string _text = "";
        public OnChangeEvent onValueChanged { get; private set; } = new OnChangeEvent();

        /// <summary>A change runs the listeners.</summary>
        public string text
        {
            get { return _text; }
            set { value ??= ""; if (_text == value) return; _text = value; onValueChanged.Invoke(value); }
        }

        internal override void OnCloned() { base.OnCloned(); onValueChanged = new OnChangeEvent(); }
    }

    public class ScrollRect : MonoBehaviour
    {
        RectTransform _content;

        /// <summary>The scene's content object: a blank child "Content", made on first look-up.</summary>
        public RectTransform content
        {
            get { return _content ??= (RectTransform)transform.Find("Viewport/Content"); }
            set { _content = value; }
        }
    }
}
