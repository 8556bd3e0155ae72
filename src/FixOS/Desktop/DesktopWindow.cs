/*
 * One application window on the desktop. It shows or hides its root and taskbar indicator,
 * switches frame and title styling on focus, and can move, resize or maximize within its parent
 * rect. Its content is scaled so that a fixed reference size fits the viewport. Bind supplies the
 * DesktopController, which plays sounds, recalculates focus and routes Focus through its own
 * checks; without it the window still opens and closes itself. IsOpen and IsVisible can differ:
 * Minimize hides the root but leaves IsOpen true and the taskbar indicator shown.
 */
using FixOS.Data;
using FixOS.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FixOS.Desktop
{
    public class DesktopWindow : MonoBehaviour, IPointerDownHandler
    {
        [SerializeField] private ApplicationType _application;
        [SerializeField] private GameObject _windowRoot = default!;
        [SerializeField] private GameObject _taskbarIndicator = default!;
        [SerializeField] private Button _closeButton = default!;
        [SerializeField] private Button _minimizeButton = default!;
        [SerializeField] private Button _maximizeButton = default!;
        [SerializeField] private RectTransform _rectTransform = default!;
        [SerializeField] private RectTransform _contentRoot = default!;
        [SerializeField] private RectTransform _contentViewport = default!;
        [SerializeField] private GameObject _resizeGrip = default!;
        [SerializeField] private Image _frameImage = default!;
        [SerializeField] private Image _headerImage = default!;
        [SerializeField] private TMP_Text _windowTitle = default!;
        [SerializeField] private Sprite _activeFrame = default!;
        [SerializeField] private Sprite _inactiveFrame = default!;
        [SerializeField] private Sprite _activeHeader = default!;
        [SerializeField] private Sprite _inactiveHeader = default!;
        /// <summary>
        /// The lower size bound used by ResizeTo. When the space left in the parent is smaller,
        /// that space wins.
        /// </summary>
        [SerializeField] private Vector2 _minimumSize = new(1472f, 744f);
        /// <summary>
        /// Content is scaled uniformly so that a box of this size fits inside the content viewport.
        /// </summary>
        [SerializeField] private Vector2 _referenceContentSize = new(1680f, 728f);
        private DesktopController? _desktop;
        private bool _maximized;
        /// <summary>
        /// Position and size captured when maximizing and put back on the next ToggleMaximize.
        /// </summary>
        private Vector2 _savedPosition;
        private Vector2 _savedSize;
        private bool _focused;
        /// <summary>
        /// Makes the first SetFocused call apply its sprites and colour even when the value equals
        /// the default false.
        /// </summary>
        private bool _styleInitialized;

        public ApplicationType Application => _application;
        public bool IsOpen { get; private set; }
        public bool IsVisible => _windowRoot != null && _windowRoot.activeSelf;
        public bool IsMaximized => _maximized;
        public RectTransform Rect => _rectTransform;
        public Vector2 MinimumSize => _minimumSize;
        public bool IsFocused => _focused;

        /// <summary>
        /// Button listeners are added here and removed in OnDestroy.
        /// </summary>
        private void Awake()
        {
            if (_closeButton != null)
                _closeButton.onClick.AddListener(Close);
            if (_minimizeButton != null)
                _minimizeButton.onClick.AddListener(Minimize);
            if (_maximizeButton != null)
                _maximizeButton.onClick.AddListener(ToggleMaximize);
        }

        public void Bind(DesktopController desktop)
        {
            _desktop = desktop;
            // Close plays the close sound only when IsOpen was true, so binding a window that has
            // never been opened is silent.
            Close();
        }

        public void Open()
        {
            IsOpen = true;
            if (_windowRoot != null)
            {
                _windowRoot.SetActive(true);
                // BringToFront also asks the desktop to recalculate focus.
                BringToFront();
            }

            if (_taskbarIndicator != null)
                _taskbarIndicator.SetActive(true);
        }

        public void Close()
        {
            if (IsOpen && _desktop != null)
                _desktop.PlaySound(SoundType.WindowClose);
            IsOpen = false;
            if (_windowRoot != null)
                _windowRoot.SetActive(false);
            if (_taskbarIndicator != null)
                _taskbarIndicator.SetActive(false);
            if (_desktop != null)
                _desktop.RefreshWindowFocus();
        }

        /// <summary>
        /// Minimize keeps IsOpen and the taskbar indicator as they are; a later Open shows the root
        /// again.
        /// </summary>
        public void Minimize()
        {
            if (_windowRoot != null)
                _windowRoot.SetActive(false);
            if (_desktop != null)
                _desktop.RefreshWindowFocus();
        }

        /// <summary>
        /// Going through the desktop applies its pause, letter and day-finished checks and records
        /// the opening. Without a desktop the window opens directly.
        /// </summary>
        public void Focus()
        {
            if (_desktop != null)
                _desktop.Open(_application);
            else
                Open();
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            BringToFront();
        }

        public void BringToFront()
        {
            if (_windowRoot != null)
                _windowRoot.transform.SetAsLastSibling();
            if (_desktop != null)
                _desktop.RefreshWindowFocus();
        }

        public void SetFocused(bool focused)
        {
            // After the first call, nothing is redone when the focus state has not changed.
            if (_styleInitialized && _focused == focused)
                return;

            _focused = focused;
            _styleInitialized = true;

            if (_frameImage != null)
                _frameImage.sprite = focused ? _activeFrame : _inactiveFrame;

            if (_headerImage != null)
                _headerImage.sprite = focused ? _activeHeader : _inactiveHeader;

            if (_windowTitle != null)
                _windowTitle.color = focused
                    ? new Color(0.08f, 0.17f, 0.29f)
                    : new Color(0.35f, 0.42f, 0.51f);
        }

        public void MoveTo(Vector2 position)
        {
            // Moves are ignored while maximized; otherwise the new position is clamped into the
            // parent.
            if (_rectTransform == null || _maximized)
                return;

            _rectTransform.anchoredPosition = position;
            ClampPosition();
        }

        public void ResizeTo(Vector2 size)
        {
            if (_rectTransform == null || _maximized)
                return;

            var parent = (RectTransform)_rectTransform.parent;
            // The space left from the current position: up to 12 short of the parent's right edge
            // and 108 short of its bottom, with y negative downward. For example, a 1920x1080
            // parent with the window at (12, -128) leaves 1896 by 844.
            var availableWidth = parent.rect.width - _rectTransform.anchoredPosition.x - 12f;
            var availableHeight = parent.rect.height + _rectTransform.anchoredPosition.y - 108f;
            // The lower bound is Min(minimum, available), which keeps the clamp range valid. If
            // only 1000 is available against a minimum of 1472, the width becomes exactly 1000.
            _rectTransform.sizeDelta = new Vector2(
                Mathf.Clamp(size.x, Mathf.Min(_minimumSize.x, availableWidth), availableWidth),
                Mathf.Clamp(size.y, Mathf.Min(_minimumSize.y, availableHeight), availableHeight));
            UpdateContentScale();
        }

        private void ClampPosition()
        {
            var parent = (RectTransform)_rectTransform.parent;
            var position = _rectTransform.anchoredPosition;
            // The math treats anchoredPosition as an offset from the parent's top-left corner. Max
            // keeps each range valid when the window is larger than the free space. For example, a
            // 744-tall window in a 1080-tall parent gives a largest downward offset of 228, so y =
            // -300 becomes -228.
            var maxX = Mathf.Max(12f, parent.rect.width - _rectTransform.rect.width - 12f);
            var maxYOffset = Mathf.Max(128f, parent.rect.height - _rectTransform.rect.height - 108f);
            _rectTransform.anchoredPosition = new Vector2(
                Mathf.Clamp(position.x, 12f, maxX),
                -Mathf.Clamp(-position.y, 128f, maxYOffset));
        }

        private void OnEnable()
        {
            UpdateContentScale();
        }

        private void OnRectTransformDimensionsChange()
        {
            UpdateContentScale();
        }

        /// <summary>
        /// The scale is recomputed every frame while the window is visible; the tolerance check in
        /// UpdateContentScale avoids rewriting localScale when nothing has changed.
        /// </summary>
        private void LateUpdate()
        {
            if (IsVisible)
                UpdateContentScale();
        }

        private void UpdateContentScale()
        {
            if (_contentRoot == null || _contentViewport == null)
                return;

            var viewport = _contentViewport.rect.size;
            // Skipped while the viewport has no size, which would otherwise give a zero or
            // negative scale.
            if (viewport.x <= 0f || viewport.y <= 0f)
                return;

            // The smaller ratio is used so the whole reference box fits. For example, a 1260x728
            // viewport gives min(0.75, 1.0) = 0.75.
            var scale = Mathf.Min(
                viewport.x / _referenceContentSize.x,
                viewport.y / _referenceContentSize.y);
            // Only x is compared because the scale is always uniform.
            if (Mathf.Abs(_contentRoot.localScale.x - scale) > 0.0001f)
                _contentRoot.localScale = new Vector3(scale, scale, 1f);
        }

        public void ToggleMaximize()
        {
            if (_rectTransform == null)
                return;

            if (!_maximized)
            {
                // The current rect is saved before it is overwritten, so restoring can return to
                // it.
                _savedPosition = _rectTransform.anchoredPosition;
                _savedSize = _rectTransform.sizeDelta;
                var parent = (RectTransform)_rectTransform.parent;
                // The maximized rect sits 16 from the left and 128 from the top and leaves 112 at
                // the bottom. For a 1920x1080 parent that is 1888 by 840.
                _rectTransform.anchoredPosition = new Vector2(16f, -128f);
                _rectTransform.sizeDelta = new Vector2(parent.rect.width - 32f, parent.rect.height - 240f);
            }
            else
            {
                _rectTransform.anchoredPosition = _savedPosition;
                _rectTransform.sizeDelta = _savedSize;
            }

            _maximized = !_maximized;
            // The resize grip is hidden while maximized; ResizeTo also refuses to resize in that
            // state.
            if (_resizeGrip != null)
                _resizeGrip.SetActive(!_maximized);
            UpdateContentScale();
        }

        private void OnDestroy()
        {
            if (_closeButton != null)
                _closeButton.onClick.RemoveListener(Close);
            if (_minimizeButton != null)
                _minimizeButton.onClick.RemoveListener(Minimize);
            if (_maximizeButton != null)
                _maximizeButton.onClick.RemoveListener(ToggleMaximize);
        }
    }
}
