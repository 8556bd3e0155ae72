/*
 * Shows account security in two modes chosen by _ownAccount: the player's own account, whose state
 * comes from World.Incident, and the account behind a revealed order that has sessions. Refresh
 * rebuilds the account list and the session list on every call, always with the own account first.
 * It then sets the text, toggle and button visibility from incident or order state. Button
 * handlers call a World Try method and pass its result and message to Feedback. The _refreshing
 * flag and SetIsOnWithoutNotify keep Refresh's own toggle updates from reaching World. While an
 * incident's own sessions are unreviewed, Refresh first attempts that review and then stops
 * without drawing.
 */
using System.Collections.Generic;
using FixOS.Data;
using FixOS.Desktop;
using FixOS.Runtime;
using FixOS.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FixOS.Applications
{
    public class GuardApplication : OrderApplicationView
    {
        [SerializeField] private DesktopController _desktop;
        [SerializeField] private HelpHubController _helpHub;
        [SerializeField] private ListItemView _rowPrefab;
        [SerializeField] private Transform _accountsRoot;
        [SerializeField] private Transform _sessionsRoot;
        [SerializeField] private TMP_Text _ownerText;
        [SerializeField] private TMP_Text _sessionText;
        [SerializeField] private TMP_Text _passwordText;
        [SerializeField] private Toggle _secondFactorToggle;
        [SerializeField] private Button _revokeButton;
        [SerializeField] private GameObject _clientEvidencePanel;
        [SerializeField] private Button _askOwnerButton;
        [SerializeField] private Button _replacePasswordButton;
        [SerializeField] private Button _reviewProtectionButton;
        [SerializeField] private TMP_Text _protectionText;
        private readonly List<ListItemView> _accountRows = new List<ListItemView>();
        private readonly List<ListItemView> _sessionRows = new List<ListItemView>();
        /// <summary>
        /// Starts true, so the view opens on the player's own account.
        /// </summary>
        private bool _ownAccount = true;
        /// <summary>
        /// Which of the own account's two session rows is chosen: false for this computer, true for
        /// the foreign device.
        /// </summary>
        private bool _ownForeignSelected;
        /// <summary>
        /// True for the whole UI-writing part of Refresh; SetSecondFactor ignores toggle events
        /// while it is set.
        /// </summary>
        private bool _refreshing;

        /// <summary>
        /// The toggle handler is attached once here and removed in OnDestroy.
        /// </summary>
        private void Awake()
        {
            if (_secondFactorToggle != null)
            {
                _secondFactorToggle.onValueChanged.AddListener(SetSecondFactor);
            }
        }

        protected override void Refresh()
        {
            RefreshContext();
            if (World == null)
            {
                return;
            }

            // Triggers the own-session review automatically on own-account view during an active,
            // unpaused incident. The outcome message is discarded, and the early return leaves the
            // panel as last drawn. Once OwnSessionsReviewed is set, this branch is skipped.
            if (_ownAccount &&
                World.Incident.IsActive &&
                !World.Incident.OwnSessionsReviewed &&
                !World.IsPaused)
            {
                World.TryReviewOwnSessions(out _);
                return;
            }

            if (_ownAccount)
            {
                SetContext("Мой аккаунт / " + World.Nickname);
            }

            // No return statement follows before the reset at the end of Refresh, so the flag
            // cannot be left set.
            _refreshing = true;
            if (_clientEvidencePanel != null)
            {
                _clientEvidencePanel.SetActive(!_ownAccount);
            }

            if (_secondFactorToggle != null)
            {
                // The toggle is only for client accounts; the own account's sign-in confirmation
                // state is shown as text in _protectionText instead.
                _secondFactorToggle.interactable = !_ownAccount && CanWork;
            }

            if (_secondFactorToggle != null)
            {
                _secondFactorToggle.gameObject.SetActive(!_ownAccount && Order != null);
            }

            if (_protectionText != null)
            {
                _protectionText.gameObject.SetActive(_ownAccount);
                _protectionText.text = World.IsRegistered
                    ? "Подтверждение входа: " + (World.Incident.SecondFactorEnabled ? "включено" : "выключено")
                    : "Профиль ещё не создан";
            }

            if (_askOwnerButton != null)
            {
                _askOwnerButton.gameObject.SetActive(!_ownAccount && Order != null && Order.IsActive);
            }

            if (_replacePasswordButton != null)
            {
                // In own mode the button appears only in the Compromised stage of an active
                // incident until the password is replaced; in client mode it appears on an active
                // order until its password is changed.
                _replacePasswordButton.gameObject.SetActive(_ownAccount
                    ? World.Incident.IsActive && World.Incident.Stage == IncidentStage.Compromised &&
                        !World.Incident.PasswordReplaced
                    : Order != null && Order.IsActive && !Order.PasswordChanged);
                // The own password depends only on the pause state, while a client password also
                // needs CanWork.
                _replacePasswordButton.interactable = _ownAccount ? !World.IsPaused : CanWork;
            }

            if (_reviewProtectionButton != null)
            {
                // Own-protection review is offered once per compromise, until SecondFactorReviewed
                // is set.
                _reviewProtectionButton.gameObject.SetActive(_ownAccount &&
                    World.Incident.IsActive &&
                    World.Incident.Stage == IncidentStage.Compromised &&
                    !World.Incident.SecondFactorReviewed);
            }

            ListViewUtility.Clear(_accountRows);
            ListViewUtility.Clear(_sessionRows);
            // The own-account row is always created first and is selected whenever the view is in
            // own mode.
            var own = ListViewUtility.Create(_rowPrefab, _accountsRoot, _accountRows);
            if (own != null)
            {
                own.Setup("Мой аккаунт", "HelpHub", "", ShowOwnAccount);
            }

            if (own != null)
            {
                own.SetSelected(_ownAccount);
            }

            foreach (var candidate in World.Orders)
            {
                // Orders not revealed yet and orders with no sessions get no account row, so they
                // cannot be opened here.
                if (!candidate.IsRevealed || candidate.Sessions.Count == 0)
                {
                    continue;
                }

                var row = ListViewUtility.Create(_rowPrefab, _accountsRoot, _accountRows);
                if (row != null)
                {
                    // foreach gives each iteration its own candidate variable, so every row's
                    // handler opens the order it was built for.
                    row.Setup(
                        candidate.Data.ClientName,
                        candidate.Data.Title,
                        GameText.Status(candidate.Status),
                        () => ShowClientAccount(candidate.Id));
                }

                if (row != null)
                {
                    // A client row is highlighted only in client mode and only for the order
                    // currently in context.
                    row.SetSelected(!_ownAccount && candidate == Order);
                }
            }

            if (_ownAccount)
            {
                if (_ownerText != null)
                {
                    _ownerText.text = "Мой аккаунт / " + World.Nickname;
                }
                // The own session list always starts with the current computer; clicking it
                // switches the detail back to that session.
                var currentSession = ListViewUtility.Create(_rowPrefab, _sessionsRoot, _sessionRows);
                if (currentSession != null)
                {
                    currentSession.Setup(
                        "Этот компьютер",
                        "Ваш текущий вход",
                        "Активен",
                        () =>
                        {
                            _ownForeignSelected = false;
                            Refresh();
                        });
                }

                if (currentSession != null)
                {
                    currentSession.SetSelected(!_ownForeignSelected);
                }

                // The foreign device row appears once the account is compromised and stays after a
                // Recovered outcome, with its status showing access revoked once
                // ForeignSessionActive is false.
                if (World.Incident.Stage == IncidentStage.Compromised ||
                    World.Incident.Outcome == IncidentOutcome.Recovered)
                {
                    var foreignSession = ListViewUtility.Create(_rowPrefab, _sessionsRoot, _sessionRows);
                    if (foreignSession != null)
                    {
                        foreignSession.Setup(
                            "Android · Chrome",
                            "Новый вход после передачи кода",
                            World.Incident.ForeignSessionActive ? "Активен" : "Доступ отозван",
                            () =>
                            {
                                _ownForeignSelected = true;
                                Refresh();
                            });
                    }

                    if (foreignSession != null)
                    {
                        foreignSession.SetSelected(_ownForeignSelected);
                    }
                }

                if (_sessionText != null)
                {
                    _sessionText.text = _ownForeignSelected
                        ? "Новое устройство: вход выполняли не вы"
                        : "Ваш текущий сеанс";
                }

                if (_passwordText != null)
                {
                    _passwordText.text = World.Incident.PasswordReplaced
                        ? "Пароль обновлён после перехвата"
                        : "Уникальный пароль профиля";
                }

                if (_secondFactorToggle != null)
                {
                    _secondFactorToggle.SetIsOnWithoutNotify(World.Incident.SecondFactorEnabled);
                }

                if (_revokeButton != null)
                {
                    // Only the active foreign session can be revoked; the current computer's
                    // session never enables this button.
                    _revokeButton.interactable = _ownForeignSelected &&
                        World.Incident.ForeignSessionActive && !World.IsPaused;
                }

                if (_revokeButton != null)
                {
                    _revokeButton.gameObject.SetActive(_ownForeignSelected && World.Incident.ForeignSessionActive);
                }
            }
            else if (Order != null)
            {
                var orderId = Order.Id;
                if (_ownerText != null)
                {
                    _ownerText.text = "Аккаунт клиента: " + Order.Data.ClientName;
                }

                foreach (var session in Order.Sessions.Values)
                {
                    var row = ListViewUtility.Create(_rowPrefab, _sessionsRoot, _sessionRows);
                    if (row != null)
                    {
                        // Status precedence: a revoked session shows as revoked whatever the owner
                        // said, then an unasked one shows as unchecked, and only after asking does
                        // BelongsToOwner pick the owner's answer.
                        row.Setup(
                            session.Data.Device,
                            session.Data.LastActivity,
                            !session.IsActive
                                ? "Доступ отозван"
                                : !session.OwnerAsked
                                    ? "Принадлежность не проверена"
                                    : session.Data.BelongsToOwner ? "Подтверждён владельцем"
                                    : "Владелец не подтверждает",
                            () => World.SelectSession(orderId, session.Data.Id));
                    }

                    if (row != null)
                    {
                        // Highlighting follows Order.SelectedSessionId, which World.SelectSession
                        // updates from a row click.
                        row.SetSelected(session.Data.Id == Order.SelectedSessionId);
                    }
                }

                // If the id is not in the dictionary, selected stays null, so the detail text
                // prompts for a session and both revoke and ask-owner buttons hide.
                Order.Sessions.TryGetValue(Order.SelectedSessionId, out var selected);
                if (_sessionText != null)
                {
                    _sessionText.text = selected != null
                        ? selected.Data.Device + "\n" + (selected.OwnerAsked
                            ? selected.Data.OwnerReply
                            : "Уточните этот вход у клиента")
                        : "Выберите сеанс";
                }

                if (_passwordText != null)
                {
                    _passwordText.text = Order.PasswordChanged
                        ? "Установлен уникальный пароль"
                        : "Пароль аккаунта ещё не обновлён";
                }

                if (_secondFactorToggle != null)
                {
                    _secondFactorToggle.SetIsOnWithoutNotify(Order.SecondFactorEnabled);
                }

                if (_revokeButton != null)
                {
                    // A revoked session cannot be revoked again; the button also hides once the
                    // order is no longer active.
                    _revokeButton.interactable = CanWork && selected != null && selected.IsActive;
                }

                if (_revokeButton != null)
                {
                    _revokeButton.gameObject.SetActive(selected != null && selected.IsActive && Order.IsActive);
                }

                if (_askOwnerButton != null)
                {
                    // Asking is offered once per active session of an active order.
                    _askOwnerButton.gameObject.SetActive(selected != null && !selected.OwnerAsked &&
                                                         selected.IsActive && Order.IsActive);
                    _askOwnerButton.interactable = CanWork;
                }
            }

            _refreshing = false;
        }

        /// <summary>
        /// The mode flags change before the World null check, so the next Refresh shows the own
        /// account even with no World. The review is attempted on every click, and failure messages
        /// are reported too.
        /// </summary>
        public void ShowOwnAccount()
        {
            _ownAccount = true;
            _ownForeignSelected = false;
            if (World == null)
            {
                return;
            }

            var reviewed = World.TryReviewOwnSessions(out var message);
            Feedback(reviewed, message);
            Refresh();
        }

        public void ShowSelectedClientAccount()
        {
            if (Order != null)
            {
                ShowClientAccount(Order.Id);
            }
        }

        /// <summary>
        /// The order is selected in World before the session review and the refresh, and the review
        /// is attempted on every visit.
        /// </summary>
        public void ShowClientAccount(string orderId)
        {
            if (World == null)
            {
                return;
            }

            _ownAccount = false;
            World.SelectOrder(orderId);
            var reviewed = World.TryReviewSessions(orderId, out var message);
            Feedback(reviewed, message);
            Refresh();
        }

        public void AskOwner()
        {
            if (_ownAccount || Order == null)
            {
                return;
            }

            // The order id is captured before the World call and reused to open that order's page
            // in the help hub.
            var orderId = Order.Id;
            var success = World.TryAskAboutSession(
                orderId,
                Order.SelectedSessionId,
                out var message);
            Feedback(success, message);

            // A successful question switches the desktop to the Browser and opens this order in
            // the help hub; on failure only the message is shown.
            if (success)
            {
                if (_desktop != null)
                {
                    _desktop.Open(ApplicationType.Browser);
                }

                if (_helpHub != null)
                {
                    _helpHub.OpenOrder(orderId);
                }
            }
        }

        public void RevokeSession()
        {
            if (World == null)
            {
                return;
            }

            // Default message for the cases where no World call is made.
            var message = "Выберите сеанс для завершения";
            bool revoked;
            if (_ownAccount)
            {
                // With the current computer selected, the && skips World, so Feedback reports
                // failure with the default prompt.
                revoked = _ownForeignSelected && World.TryRevokeOwnForeignSession(out message);
            }
            else
            {
                // If Order is null, message keeps the default prompt, which serves as the
                // user-facing reason.
                revoked = Order != null &&
                    World.TryRevokeSession(Order.Id, Order.SelectedSessionId, out message);
            }

            Feedback(revoked, message);
        }

        public void ReplacePassword()
        {
            if (World == null)
            {
                return;
            }

            // Own mode changes the player's password; client mode changes the order's; with
            // neither, a local failure prompt is reported.
            bool changed;
            string output;
            if (_ownAccount)
            {
                changed = World.TryChangeOwnPassword(out output);
            }
            else if (Order != null)
            {
                changed = World.TryChangePassword(Order.Id, out output);
            }
            else
            {
                changed = false;
                output = "Выберите аккаунт";
            }

            Feedback(changed, output);
        }

        private void SetSecondFactor(bool enabled)
        {
            // Ignores events during Refresh and any in own mode, where the toggle is hidden and
            // not interactable; only user changes on a client account reach World.
            if (_refreshing || World == null || _ownAccount || Order == null)
            {
                return;
            }

            var changed = World.TrySetSecondFactor(Order.Id, enabled, out var output);
            Feedback(changed, output);
        }

        public void ReviewOwnProtection()
        {
            // Protection review applies only to the player's own account.
            if (World == null || !_ownAccount)
            {
                return;
            }

            var reviewed = World.TryReviewOwnProtection(out var message);
            Feedback(reviewed, message);
        }

        private void OnDestroy()
        {
            // Removes the listener attached in Awake.
            if (_secondFactorToggle != null)
            {
                _secondFactorToggle.onValueChanged.RemoveListener(SetSecondFactor);
            }
        }
    }
}
