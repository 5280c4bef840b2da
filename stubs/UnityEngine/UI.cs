// Stand-in for Unity's UI, events, pointer handlers and TextMeshPro: the members the scripts use.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);

    /// <summary>Listeners added at run time; Instantiate does not copy them, as in Unity.</summary>
    [Serializable]
    public class UnityEvent
    {
        [NonSerialized]
        readonly List<UnityAction> listeners = new List<UnityAction>();
        public void AddListener(UnityAction call) { listeners.Add(call); }
        public void Invoke() { foreach (UnityAction call in listeners.ToArray()) call(); }
    }

    [Serializable]
    public class UnityEvent<T0>
    {
        [NonSerialized]
        readonly List<UnityAction<T0>> listeners = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) { listeners.Add(call); }
        public void Invoke(T0 arg0) { foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0); }
    }
}

namespace UnityEngine.EventSystems
{
    public class PointerEventData { }
    public interface IPointerEnterHandler { void OnPointerEnter(PointerEventData eventData); }
    public interface IPointerExitHandler { void OnPointerExit(PointerEventData eventData); }
    public interface IPointerDownHandler { void OnPointerDown(PointerEventData eventData); }
    public interface IPointerUpHandler { void OnPointerUp(PointerEventData eventData); }
    public interface IPointerClickHandler { void OnPointerClick(PointerEventData eventData); }
}

namespace UnityEngine.UI
{
    public class Image : Behaviour
    {
        public Sprite sprite;
        public Color color = Color.white;
        [SerializeField]
        float fill = 1;
        public float fillAmount { get { return fill; } set { fill = Math.Clamp(value, 0, 1); } }
    }

    public class Button : Behaviour
    {
        [Serializable] public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Slider : Behaviour
    {
        [Serializable] public class SliderEvent : UnityEvent<float> { }
        /// <summary>
        /// These are plain fields in this stub. Unity's Slider clamps its current value again
        /// whenever minValue, maxValue or wholeNumbers change.
        /// </summary>
        public float minValue, maxValue = 1;
        public bool wholeNumbers;
        [SerializeField]
        float current;
        public SliderEvent onValueChanged = new SliderEvent();

        public float value
        {
            get { return current; }
            // Unity's Slider value setter invokes onValueChanged when the value changes; this
            // setter never invokes it.
            set
            {
                float clamped = Math.Clamp(value, minValue, maxValue);
                current = wholeNumbers ? MathF.Round(clamped) : clamped;
            }
        }
    }

    public class Toggle : Behaviour
    {
        [Serializable] public class ToggleEvent : UnityEvent<bool> { }
        [SerializeField]
        bool on;
        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(value);
            }
        }
    }
}

namespace TMPro
{
    using UnityEngine;

    public class TextMeshProUGUI : Behaviour
    {
        public string text = "";
        public Color color = Color.white;
        public void SetText(string value) { text = value; }
    }

    public class TMP_InputField : Behaviour
    {
        [Serializable] public class SubmitEvent : UnityEvent<string> { }
        public string text = "";
        public SubmitEvent onEndEdit = new SubmitEvent();
    }
}

namespace UnityEngine.SocialPlatforms
{
    /// <summary>The one type the scripts' using of this namespace needs.</summary>
    public interface ILocalUser { }
}
