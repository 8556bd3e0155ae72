/*
 * A title-bar handle for a DesktopWindow. A press raises the window, a left double-click toggles
 * maximize, and dragging moves it. During a drag, pointer positions are converted into the
 * window's parent space, and the pointer's offset from the drag start is added to the starting
 * anchored position. MoveTo then clamps the result.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace FixOS.Desktop
{
    public class WindowDragHandle : MonoBehaviour, IBeginDragHandler, IDragHandler, IPointerDownHandler, IPointerClickHandler
    {
        [SerializeField] private DesktopWindow _window = default!;
        private Vector2 _pointerStart;
        private Vector2 _positionStart;

        public void OnPointerDown(PointerEventData eventData)
        {
            if (_window != null)
                _window.BringToFront();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (_window != null && eventData.button == PointerEventData.InputButton.Left &&
                eventData.clickCount == 2)
                _window.ToggleMaximize();
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            if (_window == null || _window.IsMaximized)
                return;

            // The start point is taken in the parent's local space, so offsets come out in the
            // same units as anchoredPosition whatever the canvas scale.
            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                (RectTransform)_window.Rect.parent,
                eventData.position, eventData.pressEventCamera, out _pointerStart);
            _positionStart = _window.Rect.anchoredPosition;
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (_window == null || _window.IsMaximized)
                return;

            RectTransformUtility.ScreenPointToLocalPointInRectangle(
                (RectTransform)_window.Rect.parent,
                eventData.position, eventData.pressEventCamera, out var current);
            // For example, with a start position of (100, -200) and a pointer that has moved by
            // (30, -10), the target is (130, -210) before clamping.
            _window.MoveTo(_positionStart + (current - _pointerStart));
        }
    }
}
