/*
 * A generic list row with title, description, status, optional icon and a single click callback
 * set by Setup. It sizes itself: RefreshLayout stacks the visible texts top to bottom at the
 * current width and writes the total into the LayoutElement's preferred height. It runs again when
 * the status text or the rect size changes. ListItemPool sets Pool and PoolKey on rent, and
 * ResetForPool clears the callback and tutorial tag before the row is stored.
 */
using TMPro;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace FixOS.UI
{
    // Data-only row.
    public class ListItemView : MonoBehaviour
    {
        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private TMP_Text _descriptionText;
        [SerializeField] private TMP_Text _statusText;
        [SerializeField] private Image _icon;
        [SerializeField] private Button _button;
        [SerializeField] private LayoutElement _layout;
        [SerializeField] private bool _compact;
        private Action _onClick;
        internal ListItemPool Pool { get; set; }
        internal int PoolKey { get; set; }
        internal void ResetForPool()
        {
            // The tutorial id is cleared only when a TutorialTarget exists, so a pooled row does
            // not carry an old tag into its next use.
            _onClick=null; if(GetComponent<TutorialTarget>()!=null)TutorialTarget.Assign(gameObject,"");
        }
        private void Awake()
        {
            if (_button != null) _button.onClick.AddListener(Click);
        }
        public void Setup(string title, string description, string status, Action onClick, Sprite icon = null, bool interactable = true)
        {
            if (_titleText != null) _titleText.text = title;
            if (_descriptionText != null) _descriptionText.text = description;
            SetStatus(status);
            if (_icon != null) { _icon.sprite = icon; _icon.enabled = icon != null; }
            _onClick = onClick;
            // Setup resets the status colour and the selection highlight. Callers that want other
            // values must call SetStatusColor or SetSelected after Setup.
            SetStatusColor(new Color(0.16f, 0.39f, 0.91f));
            SetSelected(false);
            // A row with a null callback is never clickable, whatever interactable says.
            if (_button != null) _button.interactable = interactable && onClick != null;
            RefreshLayout();
        }
        public void SetStatus(string status)
        {
            // Unchanged text returns early, so the layout is not recomputed needlessly.
            if (_statusText == null || _statusText.text == status) return;
            _statusText.text = status;
            RefreshLayout();
        }

        private void OnRectTransformDimensionsChange()
        {
            RefreshLayout();
        }
        private void RefreshLayout()
        {
            if (_layout == null || _titleText == null) return;
            float w = ((RectTransform)transform).rect.width;
            // A width of 80 or less is treated as not yet laid out, and the height is left as it
            // was.
            if (w <= 80f) return;
            // Example: on a 400-wide row with a visible icon, text starts at x 72 with width 400 −
            // 72 − 20 = 308. Without the icon it starts at x 20 with width 360.
            float left = _icon != null && _icon.gameObject.activeSelf && _icon.enabled ? 72f : 20f;
            float textWidth = w - left - 20f, y = _compact?10f:12f;
            Arrange(_titleText, left, textWidth, ref y);
            Arrange(_descriptionText, left, textWidth, ref y);
            Arrange(_statusText, left, textWidth, ref y);
            // The minimum height is 84 for compact rows and 128 otherwise. For instance, if y ends
            // at 150, the preferred height becomes 156.
            float height = Mathf.Max(_compact?84f:128f, y + 6f);
            if (Mathf.Abs(_layout.preferredHeight - height) > 0.1f) _layout.preferredHeight = height;
        }

        private static void Arrange(TMP_Text text, float left, float width, ref float y)
        {
            if (text == null) return;
            // Empty text hides its object and takes no vertical space.
            bool visible = !string.IsNullOrEmpty(text.text);
            text.gameObject.SetActive(visible);
            if (!visible) return;
            // Text is measured at the given width with an effectively unbounded height, plus 8
            // padding. The next text starts 6 below this one.
            float height = Mathf.Ceil(text.GetPreferredValues(text.text, width, 10000f).y) + 8f;
            text.rectTransform.anchoredPosition = new Vector2(left, -y);
            // With horizontally stretched anchors, this inset of −left − 20 gives the same width
            // that was measured.
            text.rectTransform.sizeDelta = new Vector2(-left - 20f, height); y += height + 6f;
        }
        public void SetSelected(bool selected)
        {
            if (_button == null) return;
            ColorBlock colors = _button.colors;
            // Selected rows get a light blue normal colour. selectedColor copies it, so a focused
            // button keeps the same tint.
            colors.normalColor = selected ? new Color(0.86f, 0.92f, 1f) : Color.white;
            colors.highlightedColor = new Color(0.9f, 0.94f, 1f);
            colors.selectedColor = colors.normalColor;
            _button.colors = colors;
        }
        public void SetStatusColor(Color color)
        {
            if (_statusText != null) _statusText.color = color;
        }
        private void Click()
        {
            _onClick?.Invoke();
        }
        private void OnDestroy()
        {
            if (_button != null) _button.onClick.RemoveListener(Click);
        }
    }
}
