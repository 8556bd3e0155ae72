// Stand-in for the TextMeshPro package: texts keep their string and colour; nothing is rendered.
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_Text : Graphic
    {
        [SerializeField] private string _text = "";
        [SerializeField] private float _fontSize = 36f;

        public string text { get { return _text; } set { _text = value; } }

        public float fontSize { get { return _fontSize; } set { _fontSize = value; } }

        /// <summary>
        /// An estimate, as no font is laid out: each character is 0.55 em wide, each line 1.2 em
        /// high, and every paragraph wraps at the given width.
        /// </summary>
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            float charWidth = _fontSize * 0.55f, widest = 0f;
            int lines = 0;
            foreach (var paragraph in (text ?? "").Split('\n'))
            {
                float length = paragraph.Length * charWidth;
                widest = Math.Max(widest, Math.Min(length, width));
                lines += width > 0f ? Math.Max(1, (int)Math.Ceiling(length / width)) : 1;
            }
            return new Vector2(widest, Math.Min(height, lines * _fontSize * 1.2f));
        }
    }

    public class TextMeshProUGUI : TMP_Text
    {
    }

    public class TMP_InputField : Selectable
    {
        public class OnChangeEvent : UnityEvent<string>
        {
        }

        [SerializeField] private string _text = "";
        [SerializeField] private OnChangeEvent _onValueChanged = new OnChangeEvent();

        public OnChangeEvent onValueChanged => _onValueChanged;

        /// <summary>Fires onValueChanged when the text changes.</summary>
        public string text
        {
            get { return _text; }
            set
            {
                value ??= "";
                if (_text == value)
                    return;
                _text = value;
                _onValueChanged.Invoke(value);
            }
        }

        public void SetTextWithoutNotify(string input) => _text = input ?? "";
    }
}
