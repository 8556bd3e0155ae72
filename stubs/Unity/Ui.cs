// Stand-in for the engine's UI package, events and event-system interfaces: stored values, no rendering or layout.
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.Events
{
    public delegate void UnityAction();

    public delegate void UnityAction<T0>(T0 arg0);

    /// <summary>Listeners added at run time; a clone of an object starts with none.</summary>
    public abstract class UnityEventBase
    {
    }

    public class UnityEvent : UnityEventBase
    {
        private readonly List<UnityAction> _calls = new List<UnityAction>();

        public void AddListener(UnityAction call) => _calls.Add(call);

        public void RemoveListener(UnityAction call) => _calls.Remove(call);

        public void Invoke()
        {
            foreach (var call in _calls.ToArray())
                call();
        }
    }

    public class UnityEvent<T0> : UnityEventBase
    {
        private readonly List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();

        public void AddListener(UnityAction<T0> call) => _calls.Add(call);

        public void RemoveListener(UnityAction<T0> call) => _calls.Remove(call);

        public void Invoke(T0 arg0)
        {
            foreach (var call in _calls.ToArray())
                call(arg0);
        }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler
    {
    }

    public interface IPointerEnterHandler : IEventSystemHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler : IEventSystemHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler : IEventSystemHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler : IEventSystemHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler : IEventSystemHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface ISubmitHandler : IEventSystemHandler
    {
        void OnSubmit(BaseEventData eventData);
    }

    public class EventSystem : MonoBehaviour
    {
        /// <summary>None unless the host sets one; event data does not need it.</summary>
        public static EventSystem current { get; set; }
    }

    public class BaseEventData
    {
        /// <summary>
        /// The event system argument is dropped here. Unity's BaseEventData keeps it, and its
        /// currentInputModule and selectedObject come from it.
        /// </summary>
        public BaseEventData(EventSystem eventSystem)
        {
        }
    }

    /// <summary>Filled in by whoever raises the event (the host or a test).</summary>
    public class PointerEventData : BaseEventData
    {
        public enum InputButton
        {
            Left,
            Right,
            Middle,
        }

        public PointerEventData(EventSystem eventSystem) : base(eventSystem)
        {
        }

        public InputButton button { get; set; }
        public int clickCount { get; set; }
        public Vector2 position { get; set; }
        public Camera pressEventCamera { get; set; }
    }
}

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor;
        public Color highlightedColor;
        public Color selectedColor;
    }

    public class Selectable : MonoBehaviour
    {
        [SerializeField] private bool _interactable = true;
        [SerializeField] private ColorBlock _colors;

        public bool interactable { get { return _interactable; } set { _interactable = value; } }

        public ColorBlock colors { get { return _colors; } set { _colors = value; } }

        /// <summary>Its own flag and every CanvasGroup above it.</summary>
        public bool IsInteractable()
        {
            if (!_interactable)
                return false;
            // The walk goes all the way to the root here. Unity stops at the first CanvasGroup
            // whose ignoreParentGroups is set, so groups above that one do not count.
            for (var node = transform; node is not null; node = node.parent)
            {
                var group = node.GetComponent<CanvasGroup>();
                if (group is not null && !group.interactable)
                    return false;
            }
            return true;
        }

        /// <summary>Whether a pointer press would reach it: active, enabled and interactable.</summary>
        protected bool Accepts(PointerEventData eventData) =>
            eventData.button == PointerEventData.InputButton.Left && enabled && gameObject.activeInHierarchy && IsInteractable();
    }

    /// <summary>
    /// This Button is not an ISubmitHandler, unlike Unity's, so a submit event does not press it;
    /// only a left click reaches onClick.
    /// </summary>
    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        [SerializeField] private ButtonClickedEvent _onClick = new ButtonClickedEvent();

        public ButtonClickedEvent onClick => _onClick;

        /// <summary>Invokes onClick only when the button is active and interactable.</summary>
        public void OnPointerClick(PointerEventData eventData)
        {
            if (Accepts(eventData))
                _onClick.Invoke();
        }
    }

    /// <summary>
    /// This Toggle has no submit handling and no ToggleGroup, unlike Unity's. Submit events do not
    /// flip it, and no group switches other toggles off.
    /// </summary>
    public class Toggle : Selectable, IPointerClickHandler
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        [SerializeField] private bool _isOn;
        [SerializeField] private ToggleEvent _onValueChanged = new ToggleEvent();

        public ToggleEvent onValueChanged => _onValueChanged;

        public bool isOn
        {
            get { return _isOn; }
            set
            {
                if (_isOn == value)
                    return;
                _isOn = value;
                _onValueChanged.Invoke(value);
            }
        }

        public void SetIsOnWithoutNotify(bool value) => _isOn = value;

        public void OnPointerClick(PointerEventData eventData)
        {
            if (Accepts(eventData))
                isOn = !isOn;
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        [SerializeField] private float _minValue;
        [SerializeField] private float _maxValue = 1f;
        [SerializeField] private float _value;
        [SerializeField] private SliderEvent _onValueChanged = new SliderEvent();

        public SliderEvent onValueChanged => _onValueChanged;

        /// <summary>
        /// Here a new minValue or maxValue leaves value as it is, even when value falls outside the
        /// range. Unity's Slider clamps value to the new range at once and fires onValueChanged if
        /// value moves.
        /// </summary>
        public float minValue { get { return _minValue; } set { _minValue = value; } }

        public float maxValue { get { return _maxValue; } set { _maxValue = value; } }

        /// <summary>Clamped to min..max; fires onValueChanged when it changes.</summary>
        public float value
        {
            get { return _value; }
            set
            {
                value = Mathf.Clamp(value, _minValue, _maxValue);
                if (_value == value)
                    return;
                _value = value;
                _onValueChanged.Invoke(value);
            }
        }

        public void SetValueWithoutNotify(float input) => _value = Mathf.Clamp(input, _minValue, _maxValue);
    }

    public class Graphic : MonoBehaviour
    {
        [SerializeField] private Color _color = Color.white;

        public Color color { get { return _color; } set { _color = value; } }

        public RectTransform rectTransform => (RectTransform)transform;
    }

    public class Image : Graphic
    {
        [SerializeField] private Sprite _sprite;

        public Sprite sprite { get { return _sprite; } set { _sprite = value; } }
    }

    public class LayoutElement : MonoBehaviour
    {
        [SerializeField] private float _preferredHeight = -1f;

        public float preferredHeight { get { return _preferredHeight; } set { _preferredHeight = value; } }
    }

    public class ScrollRect : MonoBehaviour
    {
        [SerializeField] private float _verticalNormalizedPosition = 1f;

        /// <summary>1 is the top, 0 the bottom.</summary>
        public float verticalNormalizedPosition
        {
            get { return _verticalNormalizedPosition; }
            set { _verticalNormalizedPosition = Mathf.Clamp01(value); }
        }
    }

    public class RectMask2D : MonoBehaviour
    {
        public RectTransform rectTransform => (RectTransform)transform;
    }
}
