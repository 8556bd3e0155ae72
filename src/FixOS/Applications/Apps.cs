/*
 * Three UI views each show a slice of the shared World state and forward button presses to it.
 * SecurityIncidentController redraws the incident panel, chat and action buttons on each Refresh.
 * Its actions call World's Try methods and pass the result to Feedback. SettingsApplication keeps
 * three sliders and their percent labels in step with GameAudio volumes. StoreApplication only
 * shows the credit balance.
 */
using FixOS.Audio;
using FixOS.Data;
using FixOS.Desktop;
using FixOS.UI;
using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FixOS.Applications
{
    public class SecurityIncidentController : SessionView
    {
        [SerializeField] private GameObject _incidentPanel;
        [SerializeField] private DesktopController _desktop;
        [SerializeField] private BrowserApplication _browser;
        [SerializeField] private GuardApplication _guard;
        [SerializeField] private TMP_Text _chatText;
        [SerializeField] private TMP_Text _statusText;
        [SerializeField] private Button _shareCodeButton;
        [SerializeField] private Button _finishButton;
        [SerializeField] private GameObject _incidentBanner;
        [SerializeField] private Button _questionButton;
        [SerializeField] private Button _helpButton;
        [SerializeField] private Button _reportButton;
        [SerializeField] private Button _blockButton;
        [SerializeField] private Button _accountButton;
        [SerializeField] private ChatMessageView _messagePrefab;
        [SerializeField] private Transform _messagesRoot;
        /// <summary>
        /// The stage seen on the last Refresh. When World reports a different stage, the panel is
        /// reopened, so each new incident stage brings the chat back to the front even if the
        /// player had closed it.
        /// </summary>
        private IncidentStage _lastStage;
        /// <summary>
        /// True after ClosePanel. While the incident is active, this chooses between the full panel
        /// and the small banner.
        /// </summary>
        private bool _closed;
        private readonly List<ChatMessageView> _messages = new List<ChatMessageView>();
        /// <summary>
        /// Starts at -1 so the first Refresh syncs the message views even when there are zero
        /// messages.
        /// </summary>
        private int _messageCount = -1;

        protected override void Refresh()
        {
            if (World == null)
                return;

            if (_lastStage != World.Incident.Stage)
            {
                _closed = false;
                _lastStage = World.Incident.Stage;
            }
            // Panel and banner are never shown together. While no incident is active, both stay
            // hidden.
            if (_incidentPanel != null)
                _incidentPanel.SetActive(World.Incident.IsActive && !_closed);
            if (_incidentBanner != null)
                _incidentBanner.SetActive(World.Incident.IsActive && _closed);

            if (_chatText != null)
            {
                StringBuilder sb = new StringBuilder();
                // The whole chat text is rebuilt on every Refresh. The extra "\n" after AppendLine
                // leaves a blank line between messages.
                foreach (FixOS.Runtime.ChatMessage message in World.Incident.Messages)
                    sb.AppendLine(message.Sender + ": " + message.Text + "\n");
                _chatText.text = sb.ToString();
            }

            // Views are resynced only when the message count changes. An edit to an existing
            // message that keeps the count the same is not redrawn here.
            if (_messagePrefab != null && _messagesRoot != null && _messageCount != World.Incident.Messages.Count)
            {
                ChatMessageView.Sync(_messages, _messagePrefab, _messagesRoot, World.Incident.Messages, World.Nickname);
                _messageCount = World.Incident.Messages.Count;
            }

            // The reason from CanFinishIncident is shown only while the incident is active and
            // cannot yet be finished.
            bool canFinish = World.CanFinishIncident(out string reason);
            if (_statusText != null)
                _statusText.text = World.Incident.IsActive ? (canFinish ? "Проверки выполнены. Можно продолжить смену" : reason) : "";

            // Pausing disables the share button but leaves it visible. It is shown only in the
            // Verification stage, before the sender is reported or blocked.
            if (_shareCodeButton != null)
                _shareCodeButton.interactable = World.Incident.Stage == IncidentStage.Verification && !World.Incident.Reported && !World.Incident.Blocked && !World.IsPaused;
            if (_shareCodeButton != null)
                _shareCodeButton.gameObject.SetActive(World.Incident.Stage == IncidentStage.Verification && !World.Incident.Reported && !World.Incident.Blocked);

            // The finish button is hidden until CanFinishIncident succeeds, and a pause only
            // disables it.
            if (_finishButton != null)
                _finishButton.interactable = canFinish && !World.IsPaused;
            if (_finishButton != null)
                _finishButton.gameObject.SetActive(canFinish);

            // Asking a question is offered only while the chat holds at most one message and the
            // sender is not blocked.
            if (_questionButton != null) _questionButton.gameObject.SetActive(!World.Incident.Blocked && World.Incident.Messages.Count <= 1);
            if (_helpButton != null) _helpButton.gameObject.SetActive(!World.Incident.OfficialHelpChecked);
            if (_reportButton != null) _reportButton.gameObject.SetActive(!World.Incident.Reported);
            if (_blockButton != null) _blockButton.gameObject.SetActive(!World.Incident.Blocked);
            // The account button stays visible while own sessions are unreviewed or a foreign
            // session is active. In the Compromised stage, it also stays visible while the
            // password is not replaced or the second factor is not reviewed.
            if (_accountButton != null)
                _accountButton.gameObject.SetActive(!World.Incident.OwnSessionsReviewed ||
                    World.Incident.ForeignSessionActive ||
                    (World.Incident.Stage == IncidentStage.Compromised && (!World.Incident.PasswordReplaced || !World.Incident.SecondFactorReviewed)));
        }

        /// <summary>
        /// Refresh is called straight away so the panel appears without waiting for the next state
        /// update.
        /// </summary>
        public void OpenPanel()
        {
            _closed = false;
            Refresh();
        }

        public void ClosePanel()
        {
            _closed = true;
            Refresh();
        }

        /// <summary>
        /// Closes the panel first so the banner replaces it, then brings the browser forward and
        /// opens the official help page in it.
        /// </summary>
        public void CheckOfficialHelp()
        {
            ClosePanel();
            if (_desktop != null)
                _desktop.Open(ApplicationType.Browser);
            if (_browser != null)
                _browser.OpenOfficialHelp();
        }

        /// <summary>
        /// Same pattern as CheckOfficialHelp, but it opens the Guard app on the player's own
        /// account.
        /// </summary>
        public void OpenOwnAccount()
        {
            ClosePanel();
            if (_desktop != null)
                _desktop.Open(ApplicationType.Guard);
            if (_guard != null)
                _guard.ShowOwnAccount();
        }

        public void QuestionSupport()
        {
            if (World == null)
                return;
            bool ok = World.TryQuestionSupport(out string message);
            Feedback(ok, message);
        }

        public void ShareCode()
        {
            if (World == null)
                return;
            bool ok = World.TryShareIncidentCode(out string message);
            Feedback(ok, message);
        }

        /// <summary>
        /// Reporting also blocks the sender, but the block is tried only if the report succeeded.
        /// Feedback shows the message of the last call made. If the report passes and the block
        /// fails, the report stays done and the block error is shown.
        /// </summary>
        public void ReportSupport()
        {
            if (World == null)
                return;
            bool ok = World.TryReportSupport(out string message);
            if (ok)
                ok = World.TryBlockSupport(out message);
            Feedback(ok, message);
        }

        public void BlockSupport()
        {
            if (World == null)
                return;
            bool ok = World.TryBlockSupport(out string message);
            Feedback(ok, message);
        }

        public void FinishIncident()
        {
            if (World == null)
                return;
            bool ok = World.TryFinishIncident(out string message);
            Feedback(ok, message);
        }
    }

    /// <summary>
    /// Настройки FixOS: громкость музыки, эффектов и фона.
    /// </summary>
    public class SettingsApplication : MonoBehaviour
    {
        /// <summary>
        /// Volumes are read from and written to GameAudio. The sliders only mirror those values.
        /// </summary>
        [SerializeField] private GameAudio _gameAudio;
        [SerializeField] private Slider _musicSlider;
        [SerializeField] private Slider _effectsSlider;
        [SerializeField] private Slider _ambienceSlider;
        [SerializeField] private TMP_Text _musicValueText;
        [SerializeField] private TMP_Text _effectsValueText;
        [SerializeField] private TMP_Text _ambienceValueText;

        /// <summary>
        /// Listeners are added once here and removed in OnDestroy. Enabling and disabling the
        /// window does not add duplicates.
        /// </summary>
        private void Awake()
        {
            if (_musicSlider != null) _musicSlider.onValueChanged.AddListener(SetMusic);
            if (_effectsSlider != null) _effectsSlider.onValueChanged.AddListener(SetEffects);
            if (_ambienceSlider != null) _ambienceSlider.onValueChanged.AddListener(SetAmbience);
        }

        /// <summary>
        /// SetValueWithoutNotify moves the sliders to the stored volumes without firing SetMusic
        /// and the others, so opening the window does not write the same values back to GameAudio.
        /// </summary>
        private void OnEnable()
        {
            if (_gameAudio == null)
                return;

            if (_musicSlider != null) _musicSlider.SetValueWithoutNotify(_gameAudio.MusicVolume);
            if (_effectsSlider != null) _effectsSlider.SetValueWithoutNotify(_gameAudio.EffectsVolume);
            if (_ambienceSlider != null) _ambienceSlider.SetValueWithoutNotify(_gameAudio.AmbienceVolume);
            RefreshValues();
        }

        public void SetMusic(float value)
        {
            if (_gameAudio != null) _gameAudio.SetMusicVolume(value);
            RefreshValues();
        }

        public void SetEffects(float value)
        {
            if (_gameAudio != null) _gameAudio.SetEffectsVolume(value);
            RefreshValues();
        }

        public void SetAmbience(float value)
        {
            if (_gameAudio != null) _gameAudio.SetAmbienceVolume(value);
            RefreshValues();
        }

        /// <summary>
        /// Volume is shown as a rounded percent. For example, a volume of 0.756 gives 75.6, which
        /// is shown as "76%". Without GameAudio, the labels are left unchanged.
        /// </summary>
        private void RefreshValues()
        {
            if (_gameAudio == null)
                return;
            if (_musicValueText != null) _musicValueText.text = Mathf.RoundToInt(_gameAudio.MusicVolume * 100f) + "%";
            if (_effectsValueText != null) _effectsValueText.text = Mathf.RoundToInt(_gameAudio.EffectsVolume * 100f) + "%";
            if (_ambienceValueText != null) _ambienceValueText.text = Mathf.RoundToInt(_gameAudio.AmbienceVolume * 100f) + "%";
        }

        private void OnDestroy()
        {
            if (_musicSlider != null) _musicSlider.onValueChanged.RemoveListener(SetMusic);
            if (_effectsSlider != null) _effectsSlider.onValueChanged.RemoveListener(SetEffects);
            if (_ambienceSlider != null) _ambienceSlider.onValueChanged.RemoveListener(SetAmbience);
        }
    }

    public class StoreApplication : SessionView
    {
        [SerializeField] private TMP_Text _balanceText;

        protected override void Refresh()
        {
            // Redrawn on every Refresh, so the label follows World.Credits after each purchase.
            if (World != null && _balanceText != null)
                _balanceText.text = "Баланс: " + World.Credits + " кр.";
        }
    }
}
