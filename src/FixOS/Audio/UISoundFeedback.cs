/*
 * Gives a UI element click sounds on left-button clicks and submit events, an optional hover
 * sound, and brings its enclosing desktop window forward on any pointer press. Sounds go through
 * the nearest UIAudioRouter up the hierarchy to its GameAudio, and are skipped while the element's
 * Selectable is not interactable. An element without a Selectable always counts as interactable,
 * and one with no router found stays silent.
 */
using FixOS.Data;
using FixOS.Desktop;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FixOS.Audio
{
    public class UISoundFeedback : MonoBehaviour,
        IPointerDownHandler, IPointerClickHandler, IPointerEnterHandler, ISubmitHandler
    {
        [SerializeField] private bool _playHover;
        private UIAudioRouter _router;
        private Selectable _selectable;

        private void Awake()
        {
            _router = GetComponentInParent<UIAudioRouter>();
            _selectable = GetComponent<Selectable>();
        }

        private void Play(SoundType type)
        {
            if (_selectable != null && !_selectable.IsInteractable())
            {
                return;
            }

            if (_router != null && _router.Audio != null)
            {
                _router.Audio.Play(type);
            }
        }

        private void OnEnable()
        {
            // A router that Awake could not find is looked up again on each enable, for example
            // after the element has been moved under one.
            if (_router == null)
            {
                _router = GetComponentInParent<UIAudioRouter>();
            }
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left)
            {
                Play(SoundType.Click);
            }
        }

        public void OnPointerDown(PointerEventData eventData)
        {
            // The window comes forward on a press with any button, regardless of interactability
            // or sound settings.
            var window = GetComponentInParent<DesktopWindow>();
            if (window != null)
            {
                window.BringToFront();
            }
        }

        public void OnSubmit(BaseEventData eventData)
        {
            Play(SoundType.Click);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
            if (_playHover)
            {
                Play(SoundType.Hover);
            }
        }
    }
}
