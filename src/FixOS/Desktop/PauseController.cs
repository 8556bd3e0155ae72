/*
 * Handles pausing and leaving the session. On Escape it does nothing while a story letter is open;
 * otherwise it closes the report first if that is open and the game is not paused, and in all
 * other cases toggles pause through World. Refresh makes the pause panel follow World.IsPaused.
 * Going to the main menu always pauses first. With saving enabled it saves and loads the menu
 * scene; with saving disabled it shows a confirmation that warns progress will restart.
 */
using FixOS.UI;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.SceneManagement;

namespace FixOS.Desktop
{
    public class PauseController : SessionView
    {
        [SerializeField] private GameObject _pausePanel = default!;
        [SerializeField] private GameObject _settingsPanel = default!;
        [SerializeField] private Applications.ReportController _report = default!;
        [SerializeField] private GameObject _exitConfirmation = default!;
        [SerializeField] private TMPro.TMP_Text _exitText = default!;
        [SerializeField] private string _menuSceneName = "MainMenu";

        private void Update()
        {
            if (Keyboard.current != null && Keyboard.current.escapeKey.wasPressedThisFrame)
            {
                if (World == null || World.StoryLetterOpen)
                    return;
                // Closing the report takes priority, so one Escape press closes the report and the
                // next one pauses.
                if (!World.IsPaused && _report != null && _report.IsOpen)
                {
                    _report.Close();
                    return;
                }

                if (World.IsPaused)
                    Resume();
                else
                    Pause();
            }
        }

        protected override void Refresh()
        {
            if (_pausePanel != null && World != null)
                _pausePanel.SetActive(World.IsPaused);
        }

        public void Pause()
        {
            if (World != null)
                World.SetPaused(true);
        }

        public void Resume()
        {
            // Hiding the settings and exit panels here keeps them from showing again on the next
            // pause.
            if (_settingsPanel != null)
                _settingsPanel.SetActive(false);
            if (_exitConfirmation != null)
                _exitConfirmation.SetActive(false);
            if (World != null)
                World.SetPaused(false);
        }

        public void OpenSettings()
        {
            // Opening settings also pauses the game.
            Pause();
            if (_settingsPanel != null)
                _settingsPanel.SetActive(true);
        }

        public void RequestMainMenu()
        {
            if (Session == null)
                return;

            Pause();
            // With saving enabled the game leaves at once. Otherwise it asks for confirmation, and
            // if no confirmation panel is assigned it reports an error and stays paused.
            if (Session.SavingEnabled)
            {
                ReturnToMainMenu();
            }
            else if (_exitConfirmation != null)
            {
                if (_exitText != null)
                    _exitText.text = "Сохранение смены выключено. При новом запуске прогресс начнётся заново.";
                _exitConfirmation.SetActive(true);
            }
            else
            {
                Feedback(false, "Подключите окно подтверждения выхода без сохранения");
            }
        }

        public void ReturnToMainMenu()
        {
            // The scene is checked before anything is saved, so a missing menu scene gives
            // feedback and no checkpoint is written.
            if (!Application.CanStreamedLevelBeLoaded(_menuSceneName))
            {
                Feedback(false, "Сцена меню не добавлена в список сборки");
                return;
            }

            // A checkpoint is requested on every exit, including the path confirmed with
            // SavingEnabled false.
            if (Session != null)
                Session.SaveCheckpoint();
            SceneManager.LoadScene(_menuSceneName);
        }
    }
}
