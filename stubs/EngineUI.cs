// Stand-in for the engine's UI packages: events, pointer interfaces, the UI widgets (slider, input
// field, toggle, text, button), TextMeshPro text with a measured size, and the camera package's
// target group.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    public abstract class UnityEventBase
    {
        protected readonly List<Delegate> listeners = new List<Delegate>();
    }

    public class UnityEvent : UnityEventBase
    {
        public void AddListener(UnityAction call) => listeners.Add(call);

        public void Invoke()
        {
            foreach (UnityAction call in listeners.ToArray()) call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        public void AddListener(UnityAction<T0> call) => listeners.Add(call);

        public void Invoke(T0 arg0)
        {
            foreach (UnityAction<T0> call in listeners.ToArray()) call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler : IEventSystemHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public class BaseEventData { }

    public class PointerEventData : BaseEventData
    {
        public Vector2 position { get; set; }
    }
}

namespace UnityEngine.UI
{
    public class Slider : MonoBehaviour
    {
        public class SliderEvent : UnityEvent<float> { }

        float current, min, max = 1;

        public SliderEvent onValueChanged = new SliderEvent();

        public float minValue { get { return min; } set { min = value; Set(current); } }
        public float maxValue { get { return max; } set { max = value; Set(current); } }
        public float value { get { return current; } set { Set(value); } }

        void Set(float input)
        {
            input = Mathf.Clamp(input, min, max);
            if (input == current) return;
            current = input;
            onValueChanged.Invoke(current);
        }
    }

    public class InputField : MonoBehaviour
    {
        public class OnChangeEvent : UnityEvent<string> { }

        string current = "";

        public OnChangeEvent onValueChanged = new OnChangeEvent();

        /// <summary>Stand-in only: the setter lets the start mark the field as being typed in.</summary>
        public bool isFocused { get; set; }

        public string text
        {
            get { return current; }
            set
            {
                if (current == (value ?? "")) return;
                current = value ?? "";
                onValueChanged.Invoke(current);
            }
        }

        public void SetTextWithoutNotify(string input) => current = input ?? "";
    }

    public class Toggle : MonoBehaviour
    {
        public class ToggleEvent : UnityEvent<bool> { }

        bool on = true;

        public ToggleEvent onValueChanged = new ToggleEvent();

        public bool isOn
        {
            get { return on; }
            set
            {
                if (on == value) return;
                on = value;
                onValueChanged.Invoke(on);
            }
        }

        public void SetIsOnWithoutNotify(bool value) => on = value;
    }

    public class Text : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class Button : MonoBehaviour, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            // Any click fires onClick while the button is active and enabled, whereas Unity's
            // button also requires the left pointer button and that interactable is set.
            if (isActiveAndEnabled) onClick.Invoke();
        }
    }
}

namespace TMPro
{
    /// <summary>Measured as 10 px per character of the longest line and 20 px per line.</summary>
    public class TextMeshProUGUI : UnityEngine.MonoBehaviour
    {
        public string text { get; set; }

        string[] lines => string.IsNullOrEmpty(text) ? new string[0] : text.Split('\n');
        public float preferredWidth => lines.Select(l => l.Length).DefaultIfEmpty(0).Max() * 10f;
        public float preferredHeight => lines.Length * 20f;
    }
}

namespace Cinemachine
{
    public class CinemachineTargetGroup : UnityEngine.MonoBehaviour
    {
        [Serializable]
        public struct Target
        {
            public UnityEngine.Transform target;
            public float weight;
            public float radius;
        }

        public Target[] m_Targets = new Target[0];

        public void AddMember(UnityEngine.Transform t, float weight, float radius)
        {
            if (m_Targets.Any(m => m.target == t)) return;
            m_Targets = m_Targets.Append(new Target { target = t, weight = weight, radius = radius }).ToArray();
        }
    }
}
