using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FixOS.UI
{
    /// <summary>
    /// Keeps a long text's LayoutElement height equal to its text height
    /// so nothing gets clipped inside a ScrollRect.
    /// Recalculates only when the text or the measurement width changes.
    /// </summary>
    public class ScrollableTextView : MonoBehaviour
    {
        [SerializeField] private TMP_Text _text;
        [SerializeField] private LayoutElement _layout;
        private string _previousText;
        private float _previousWidth;

        public void Configure(TMP_Text text, LayoutElement layout)
        {
            _text = text;
            _layout = layout;
        }

        private void OnEnable() { Refresh(); }
        private void LateUpdate() { Refresh(); }

        private void Refresh()
        {
            if (_text == null || _layout == null) return;
            float w = _text.rectTransform.rect.width;
            // Skips zero width before layout and unchanged text at the same width within 0.1.
            if (w <= 0f || (_previousText == _text.text && Mathf.Abs(_previousWidth - w) < 0.1f)) return;
            _previousText = _text.text; _previousWidth = w;
            // Measured at the current width with a near-unbounded height, plus 8 of padding.
            _layout.preferredHeight = Mathf.Ceil(_text.GetPreferredValues(_text.text, w, 10000f).y) + 8f;
        }
    }
}
