/*
 * Runs the game desktop. The first Refresh binds every window in _windows. Whenever
 * World.CurrentDay differs from the last day shown, it closes all windows and hides the start
 * menu, and on each Refresh it picks the wallpaper sprite. Applications open through
 * Open(ApplicationType), which does nothing while World is missing, paused, showing a story letter
 * or finished for the day; it then shows the matching window and records the opening in World.
 * Windows call back into RefreshWindowFocus and PlaySound, so focus styling is decided here for
 * all windows together.
 */
using FixOS.Audio;
using FixOS.Data;
using FixOS.Runtime;
using FixOS.UI;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace FixOS.Desktop
{
    public class DesktopController : SessionView
    {
        /// <summary>
        /// Open uses the first entry whose Application matches, so a later window with the same
        /// application is never opened by it.
        /// </summary>
        [SerializeField] private DesktopWindow[] _windows = default!;
        [SerializeField] private GameObject _startMenu = default!;
        [SerializeField] private Image _wallpaper = default!;
        [SerializeField] private Sprite _defaultWallpaper = default!;
        [SerializeField] private Sprite _artistWallpaper = default!;
        [SerializeField] private GameAudio _gameAudio = default!;
        /// <summary>
        /// Makes the binding pass run once; after that the flag stays true for the life of this
        /// component.
        /// </summary>
        private bool _bound;
        /// <summary>
        /// Starts at 0, so on the first Refresh with a World any CurrentDay other than 0 counts as
        /// a change and triggers the reset.
        /// </summary>
        private int _shownDay;

        protected override void Refresh()
        {
            if (!_bound && _windows != null)
            {
                // Bind also closes each window, so every bound window starts hidden; each Close
                // calls back into RefreshWindowFocus here.
                foreach (var window in _windows)
                {
                    if (window != null)
                        window.Bind(this);
                }

                _bound = true;
            }

            if (World != null && _shownDay != World.CurrentDay)
            {
                // The day is stored before the windows are closed, so the reset runs once per day
                // change and not on every later Refresh.
                _shownDay = World.CurrentDay;
                if (_windows != null)
                {
                    foreach (var window in _windows)
                    {
                        if (window != null)
                            window.Close();
                    }
                }

                if (_startMenu != null)
                    _startMenu.SetActive(false);
            }

            // The artist sprite is used only when World reports it selected and the sprite is
            // assigned; otherwise the default sprite is shown.
            if (_wallpaper != null && World != null)
                _wallpaper.sprite = World.ArtistWallpaperSelected && _artistWallpaper != null
                    ? _artistWallpaper
                    : _defaultWallpaper;
        }

        /// <summary>
        /// This overload takes an int, which lets a serialized UI event pass the application. The
        /// value is cast straight to ApplicationType, so a number with no matching window ends at
        /// the warning in Open.
        /// </summary>
        public void Open(int application)
        {
            Open((ApplicationType)application);
        }

        public void RefreshWindowFocus()
        {
            if (_windows == null)
                return;

            // Focus goes to the visible window whose own transform has the highest sibling index.
            // For example, visible windows at indexes 2 and 5 give focus to the one at 5. If none
            // are visible, focused stays null and every window is styled as unfocused.
            DesktopWindow focused = null;
            foreach (var window in _windows)
            {
                if (window != null && window.IsVisible)
                {
                    if (focused == null ||
                        window.transform.GetSiblingIndex() > focused.transform.GetSiblingIndex())
                        focused = window;
                }
            }

            foreach (var window in _windows)
            {
                if (window != null)
                    window.SetFocused(window == focused);
            }
        }

        public void Open(ApplicationType application)
        {
            if (World == null || World.IsPaused || World.StoryLetterOpen || World.DayFinished || _windows == null)
                return;

            foreach (var window in _windows)
            {
                if (window != null && window.Application == application)
                {
                    // The sound plays only for a window that is closed or minimized, so opening an
                    // already visible window just raises it without a sound.
                    if (!window.IsVisible)
                        PlaySound(SoundType.WindowOpen);
                    window.Open();
                    // The opening is recorded on every successful call, even when the window was
                    // already visible.
                    World.MarkApplicationOpened(application);
                    if (_startMenu != null)
                        _startMenu.SetActive(false);
                    return;
                }
            }

            // Reached only when no bound window matches the application.
            Debug.LogWarning($"Не подключено окно {application}", this);
        }

        public void ToggleStartMenu()
        {
            if (_startMenu != null)
            {
                // The start menu is blocked under the same World conditions that block opening an
                // application.
                if (World == null ||
                    World.IsPaused || World.StoryLetterOpen || World.DayFinished)
                    return;
                _startMenu.SetActive(!_startMenu.activeSelf);
            }
        }

        public void PlaySound(SoundType type)
        {
            if (_gameAudio != null)
                _gameAudio.Play(type);
        }

        public void SetArtistWallpaper()
        {
            if (World == null)
                return;

            // The result and message go to Feedback. The wallpaper sprite itself changes on the
            // next Refresh, which reads ArtistWallpaperSelected.
            var success = World.TrySelectArtistWallpaper(out var message);
            Feedback(success, message);
        }
    }
}
