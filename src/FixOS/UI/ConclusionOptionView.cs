/*
 * A radio-style row for one report conclusion. The button click wired in Awake goes through Choose
 * to the callback installed by Bind, carrying the serialized conclusion. The owner then calls
 * SetState to show the selection and whether clicks are accepted. The row displays selection but
 * never changes IsSelected itself.
 */
using FixOS.Data;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FixOS.UI
{
    // Dynamic conclusion row. The TMP prefab remains in the scene; only data and selected state arrive from report data.
    public sealed class ConclusionOptionView : MonoBehaviour
    {
        [SerializeField] private ReportConclusion _conclusion;
        [SerializeField] private Button _button;
        [SerializeField] private Image _surface;
        [SerializeField] private Image _radio;
        [SerializeField] private TMP_Text _title;
        [SerializeField] private Sprite _normalSurface;
        [SerializeField] private Sprite _selectedSurface;
        [SerializeField] private Sprite _radioOff;
        [SerializeField] private Sprite _radioOn;
        private Action<ReportConclusion> _choose;
        public ReportConclusion Conclusion { get { return _conclusion; } }
        public bool IsSelected { get; private set; }
        private void Awake()
        {
            _button.onClick.AddListener(Choose);
        }
        public void Bind(Action<ReportConclusion> choose)
        {
            _choose = choose;
        }
        public void Choose()
        {
            // Clicks before Bind has been called, or after OnDestroy, do nothing.
            _choose?.Invoke(_conclusion);
        }
        public void SetState(bool selected, bool interactable)
        {
            IsSelected = selected;
            _button.interactable = interactable;
            _surface.sprite = selected ? _selectedSurface : _normalSurface;
            _radio.sprite = selected ? _radioOn : _radioOff;
            // The selected title uses the same blue that ListItemView uses for status text; an
            // unselected title uses a dark navy.
            _title.color = selected ? new Color(0.16f, 0.39f, 0.91f) : new Color(0.08f, 0.17f, 0.29f);
        }
        private void OnDestroy()
        {
            if (_button != null)
            { _button.onClick.RemoveListener(Choose); }
            // Dropping the delegate releases whatever object the bound callback captured.
            _choose = null;
        }
    }
}
