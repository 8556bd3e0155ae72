/*
 * Runs the help hub as one window that shows exactly one of three panels: registration until
 * World.IsRegistered is true, then either the order inbox or the order chat, chosen by _chatOpen.
 * Refresh rebuilds the order rows on every call. It then fills the detail area either from an
 * Available order being previewed (_previewOrderId) or from World.SelectedOrder, and finishes with
 * RefreshTime for the deadline line. OpenOrder sends Available orders to the preview and all other
 * statuses to World.SelectOrder; AcceptPreviewOrder clears the preview only when acceptance
 * succeeds. Navigation flags reset whenever World.CurrentDay changes, and the tool buttons hand
 * off to other desktop applications.
 */
using System.Collections.Generic;
using System.Text;
using FixOS.Data;
using FixOS.Desktop;
using FixOS.Runtime;
using FixOS.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FixOS.Applications
{
    /// <summary>HelpHub: single entry point that merges registration, orders and chat into one application with three embedded screens.</summary>
    public class HelpHubController : SessionView
    {
        [SerializeField] private DesktopController _desktop;
        [SerializeField] private BrowserApplication _browser;
        [SerializeField] private GuardApplication _guard;
        [SerializeField] private VisualLibrary _visuals;
        [SerializeField] private GameObject _registrationPanel;
        [SerializeField] private GameObject _ordersPanel;
        [SerializeField] private GameObject _chatPanel;
        [SerializeField] private TMP_InputField _nicknameInput;
        [SerializeField] private TMP_Text _registrationStatus;
        [SerializeField] private TMP_Text _chatText;
        [SerializeField] private TMP_Text _orderTitle;
        [SerializeField] private TMP_Text _deadlineText;
        [SerializeField] private ListItemView _rowPrefab;
        [SerializeField] private Transform _ordersRoot;
        [SerializeField] private Button _acceptButton;
        [SerializeField] private Button _filesButton;
        [SerializeField] private Button _linkButton;
        [SerializeField] private Button _accountButton;
        [SerializeField] private Button _reportButton;
        [SerializeField] private Image _clientAvatar;
        [SerializeField] private ChatMessageView _messagePrefab;
        [SerializeField] private Transform _messagesRoot;
        [SerializeField] private GameObject _previewPanel;
        [SerializeField] private Button _ordersButton;
        [SerializeField] private Button _archiveButton;
        [SerializeField] private TMP_Text _ordersHeading;
        [SerializeField] private TMP_Text _emptyText;
        [SerializeField] private Button _passwordButton;
        [SerializeField] private Button _registerButton;

        /// <summary>
        /// Rows spawned for the current list; ListViewUtility clears and refills them on every
        /// Refresh, so they never carry state between calls.
        /// </summary>
        private readonly List<ListItemView> _rows = new List<ListItemView>();
        /// <summary>
        /// Id of an Available order opened read-only. An empty string means no preview, and the
        /// detail area then follows World.SelectedOrder.
        /// </summary>
        private string _previewOrderId = "";
        /// <summary>
        /// Registration choices are kept locally and reach World only when Register passes them to
        /// TryRegister.
        /// </summary>
        private bool _uniquePassword;
        private bool _secondFactor;
        /// <summary>
        /// After registration, picks the chat panel (true) or the orders panel (false).
        /// </summary>
        private bool _chatOpen;
        private bool _showArchive;
        private readonly List<ChatMessageView> _messages = new List<ChatMessageView>();
        private string _shownOrderId = "";
        /// <summary>
        /// Starts at -1 so the first selected order always triggers a bubble sync, even when it has
        /// zero messages.
        /// </summary>
        private int _shownMessageCount = -1;
        /// <summary>
        /// Last day rendered. It starts at 0, so the first Refresh on any other day resets
        /// navigation.
        /// </summary>
        private int _shownDay;
        /// <summary>
        /// A nickname made only of whitespace counts as missing, the same test RefreshRegistration
        /// uses.
        /// </summary>
        public bool HasNickname { get { return _nicknameInput != null && !string.IsNullOrWhiteSpace(_nicknameInput.text); } }
        public bool HasUniquePassword { get { return _uniquePassword; } }
        public bool HasSecondFactor { get { return _secondFactor; } }

        /// <summary>
        /// Keeps the register button in step with typing; OnDestroy removes the same listener.
        /// </summary>
        private void Awake() { if (_nicknameInput != null) _nicknameInput.onValueChanged.AddListener(OnNicknameChanged); }
        private void OnNicknameChanged(string nickname) { RefreshRegistration(); }

        private void RefreshRegistration()
        {
            // Once a password is generated the button locks and its label changes, because nothing
            // in this class sets _uniquePassword back to false.
            if (_passwordButton != null) { _passwordButton.interactable = !_uniquePassword; _passwordButton.GetComponentInChildren<TMP_Text>(true).text = _uniquePassword ? "Пароль создан" : "Создать пароль"; }
            // Register is enabled only when all three are present: generated password, second
            // factor and a non-blank nickname.
            if (_registerButton != null) _registerButton.interactable = _uniquePassword && _secondFactor && _nicknameInput != null && !string.IsNullOrWhiteSpace(_nicknameInput.text);
        }

        protected override void Refresh()
        {
            if (World == null) return;
            // A new day closes the chat, the archive and any preview, so the shift starts on the
            // inbox.
            if (_shownDay != World.CurrentDay)
            {
                _shownDay = World.CurrentDay;
                _chatOpen = false;
                _showArchive = false;
                _previewOrderId = "";
            }
            RefreshRegistration();
            // At most one panel is active: registration while unregistered, otherwise orders or
            // chat depending on _chatOpen.
            if (_registrationPanel != null) _registrationPanel.SetActive(!World.IsRegistered);
            if (_ordersPanel != null) _ordersPanel.SetActive(World.IsRegistered && !_chatOpen);
            if (_chatPanel != null) _chatPanel.SetActive(World.IsRegistered && _chatOpen);
            // The inbox behaves like a small order mailbox. Completed jobs are parked in an
            // archive view instead of staying mixed with requests that can still be accepted.
            bool hasArchive = false;
            // Any terminal order makes the history button available, whether or not it is
            // revealed.
            foreach (OrderRuntime archiveOrder in World.Orders) if (archiveOrder.IsTerminal) hasArchive = true;
            // The back-to-inbox button exists only inside the chat; the history button exists only
            // on the order list.
            if (_ordersButton != null) _ordersButton.gameObject.SetActive(World.IsRegistered && _chatOpen);
            if (_archiveButton != null) { _archiveButton.gameObject.SetActive(World.IsRegistered && !_chatOpen && hasArchive); _archiveButton.GetComponentInChildren<TMP_Text>(true).text = _showArchive ? "Входящие" : "История"; }
            if (_ordersHeading != null) _ordersHeading.text = _showArchive ? "История заказов" : "Входящие заказы";
            ListViewUtility.Clear(_rows);
            foreach (OrderRuntime order in World.Orders)
            {
                // Unrevealed orders are never listed. The inbox shows non-terminal orders and the
                // archive shows terminal ones, because IsTerminal must equal _showArchive.
                if (!order.IsRevealed || order.IsTerminal != _showArchive) continue;
                ListItemView row = ListViewUtility.Create(_rowPrefab, _ordersRoot, _rows);
                if (row == null) continue;
                // Tutorial orders show no deadline; others show their duration in minutes plus the
                // fine, so 300 seconds shows as 5.
                string deadline = order.Data.Kind == OrderKind.Tutorial
                    ? "Без срока"
                    : order.Data.DurationSeconds / 60 + " минут / штраф " + order.Data.Fine + " кр.";
                row.Setup(order.Data.Title, order.Data.ClientName + " / " + order.Data.Reward + " кр.\n" + deadline,
                    order.IsUnread ? "Новое" : GameText.Status(order.Status), () => OpenOrder(order.Id),
                    _visuals != null ? _visuals.Get(order.Data.AvatarId) : null, true);
                // Tags tutorial rows so the tutorial can point at them.
                if (order.Data.Kind == OrderKind.Tutorial) TutorialTarget.Assign(row.gameObject, "tutorial.order");
                // Highlighting applies only in chat mode and marks whichever order is previewed or
                // selected.
                row.SetSelected(_chatOpen && (order.Id == _previewOrderId || order == World.SelectedOrder));
            }
            // The placeholder appears only when the filter left no rows, and its wording follows
            // the current mode.
            if (_emptyText != null) { _emptyText.gameObject.SetActive(_rows.Count == 0); _emptyText.text = _showArchive ? "Завершённых заказов пока нет" : "Новых заявок пока нет.\nОни появятся здесь по ходу смены."; }

            OrderRuntime selected = World.SelectedOrder;
            bool isPreview = !string.IsNullOrEmpty(_previewOrderId);
            // The avatar follows the preview when there is one, otherwise the selected order;
            // everything else below uses preview or selected explicitly.
            OrderRuntime visible = isPreview ? World.GetOrder(_previewOrderId) : selected;
            if (_clientAvatar != null) _clientAvatar.sprite = visible != null && _visuals != null ? _visuals.Get(visible.Data.AvatarId) : null;
            // Tool buttons belong to the accepted, selected order, so all are hidden during a
            // preview and each appears only when the order has files, links or sessions.
            if (_filesButton != null) _filesButton.gameObject.SetActive(!isPreview && selected != null && selected.Files.Count > 0);
            if (_linkButton != null) _linkButton.gameObject.SetActive(!isPreview && selected != null && selected.Links.Count > 0);
            if (_accountButton != null) _accountButton.gameObject.SetActive(!isPreview && selected != null && selected.Sessions.Count > 0);
            // Reporting also needs the order to be active and no incident to be running.
            if (_reportButton != null) _reportButton.gameObject.SetActive(!isPreview && selected != null && selected.IsActive && !World.Incident.IsActive);
            if (_previewPanel != null) _previewPanel.SetActive(isPreview);
            // Hides the container two levels above _messagesRoot during a preview, so no chat
            // bubbles sit under the read-only description.
            if (_messagesRoot != null) _messagesRoot.parent.parent.gameObject.SetActive(!isPreview);
            if (!string.IsNullOrEmpty(_previewOrderId))
            {
                OrderRuntime preview = World.GetOrder(_previewOrderId);
                // The refusal reason is appended to the description only when acceptance is not
                // allowed, and it also disables the accept button.
                bool canAccept = World.CanAccept(preview, out string reason);
                if (preview != null)
                {
                    if (_orderTitle != null) _orderTitle.text = preview.Data.ClientName + " / " + preview.Data.Title;
                    if (_chatText != null) _chatText.text = preview.Data.Description + "\n\nОплата: " + preview.Data.Reward + " кр.\nОпыт: " + preview.Data.Experience + "\nАктивных заказов: " + World.ActiveOrderCount + " / 3\n" + (preview.Data.Kind == OrderKind.Tutorial ? "Без срока и штрафа" : "Штраф: " + preview.Data.Fine + " кр.") + (canAccept ? "" : "\n\n" + reason);
                }
                if (_acceptButton != null) { _acceptButton.gameObject.SetActive(true); _acceptButton.interactable = canAccept; }
            }
            else if (selected != null)
            {
                // Accepted orders have nothing to accept, so the button is hidden outside the
                // preview.
                if (_acceptButton != null) _acceptButton.gameObject.SetActive(false);
                if (_orderTitle != null) _orderTitle.text = selected.Data.ClientName + " / " + selected.Data.Title;
                if (_chatText != null)
                {
                    StringBuilder builder = new StringBuilder();
                    // Plain transcript of every message. Each message is followed by an extra
                    // blank line from AppendLine plus the embedded newline.
                    foreach (ChatMessage message in selected.Messages) builder.AppendLine(message.Sender + ": " + message.Text + "\n");
                    _chatText.text = builder.ToString();
                }
                if (_messagePrefab != null && _messagesRoot != null)
                {
                    // Chat is append-only during normal play, so the bubbles are only synced
                    // when the selected order or its message count changes.
                    if (_shownOrderId != selected.Id || _shownMessageCount != selected.Messages.Count)
                    {
                        ChatMessageView.Sync(_messages, _messagePrefab, _messagesRoot, selected.Messages, World.Nickname);
                        _shownOrderId = selected.Id;
                        _shownMessageCount = selected.Messages.Count;
                        // Scrolls only after a sync, so reading older messages is not interrupted
                        // while nothing new arrives.
                        StartCoroutine(ScrollToLatest());
                    }
                }
            }
            RefreshTime();
        }

        /// <summary>The order chat is laid out top-down. After messages are spawned the content
        /// height is one frame behind, so keep the chat pinned to its newest message.</summary>
        private System.Collections.IEnumerator ScrollToLatest()
        {
            yield return null;
            if (_messagesRoot == null) yield break;
            // Forces the layout rebuild now, so the scroll position is applied to the new content
            // height.
            Canvas.ForceUpdateCanvases();
            ScrollRect scroll = _messagesRoot.GetComponentInParent<ScrollRect>();
            // In a ScrollRect a vertical normalized position of 0 is the bottom, which is where
            // the newest message sits.
            if (scroll != null) scroll.verticalNormalizedPosition = 0f;
        }
        protected override void RefreshTime()
        {
            if (World == null || _deadlineText == null) return;
            // Resets to the normal colour on each call; only the urgency checks below override it.
            _deadlineText.color = new Color(0.16f, 0.39f, 0.91f);
            if (!string.IsNullOrEmpty(_previewOrderId))
            {
                OrderRuntime preview = World.GetOrder(_previewOrderId);
                // The preview projects the deadline from now; for example, 100 seconds elapsed
                // plus a 300 second duration shows the clock at 400.
                _deadlineText.text = preview == null ? "" : preview.Data.Kind == OrderKind.Tutorial ? "Учебный заказ: без срока" : "Если принять сейчас: до " + World.DisplayClockAt(World.ElapsedSeconds + preview.Data.DurationSeconds);
                return;
            }
            OrderRuntime selected = World.SelectedOrder;
            if (selected != null && selected.IsActive && selected.Data.Kind != OrderKind.Tutorial)
            {
                double remaining = World.RemainingSeconds(selected);
                // Urgency applies only to active, non-tutorial orders: 20 seconds or less turns
                // red, 60 or less orange, so 45 seconds left shows orange.
                if (remaining <= 20) _deadlineText.color = new Color(0.71f, 0.25f, 0.25f);
                else if (remaining <= 60) _deadlineText.color = new Color(0.65f, 0.36f, 0.05f);
            }
            // The order of checks: nothing selected gives empty text, then tutorial, then a
            // finished order shows its day and status, and only otherwise the deadline clock, time
            // left and status.
            _deadlineText.text = selected == null ? "" : selected.Data.Kind == OrderKind.Tutorial ? "Учебный заказ: без срока" : selected.IsTerminal ? "День " + selected.Data.Day + " / " + GameText.Status(selected.Status) : "До " + World.DisplayClockAt(selected.DeadlineAt) + " / " + GameText.Remaining(World.RemainingSeconds(selected)) + " / " + GameText.Status(selected.Status);
        }

        /// <summary>
        /// Both setters only change local flags and refresh the button states; World is told
        /// nothing until Register.
        /// </summary>
        public void GeneratePassword() { _uniquePassword = true; RefreshRegistration(); }
        public void SetRegistrationSecondFactor(bool enabled) { _secondFactor = enabled; RefreshRegistration(); }
        public void Register()
        {
            if (World == null) return;
            // Without an input field, a fixed fallback nickname is used.
            string nickname = _nicknameInput != null ? _nicknameInput.text : "FixUser";
            bool ok = World.TryRegister(nickname, _uniquePassword, _secondFactor, out string message);
            if (_registrationStatus != null) _registrationStatus.text = message;
            Feedback(ok, message);
        }

        /// <summary>Opens the request from Browser. New requests always stop at a read-only case file.</summary>
        public void OpenOrder(string id)
        {
            // Browser owns the desktop surface, so keep the client inbox visible even while reading details.
            if (_browser != null) _browser.OpenHelpHub();
            if (World == null) return;
            OrderRuntime order = World.GetOrder(id);
            if (order == null || !order.IsRevealed) return;
            // Available orders open as a read-only preview without becoming selected, and either
            // path marks the order read.
            if (order.Status == OrderStatus.Available)
            {
                _previewOrderId = id;
                _chatOpen = true;
                World.MarkOrderRead(id);
                Refresh();
                return;
            }
            _previewOrderId = "";
            _chatOpen = true;
            World.MarkOrderRead(id);
            World.SelectOrder(id);
            Refresh();
        }

        public void AcceptPreviewOrder()
        {
            if (World == null || string.IsNullOrEmpty(_previewOrderId)) return;
            bool ok = World.TryAcceptOrder(_previewOrderId, out string message);
            // Keeping the preview on failure leaves the refusal visible; on success the detail
            // area falls back to World.SelectedOrder.
            if (ok) _previewOrderId = "";
            Feedback(ok, message);
            Refresh();
        }
        /// <summary>
        /// ShowOrders always lands on the inbox, while ToggleArchive flips between inbox and
        /// history; both leave the chat and drop any preview.
        /// </summary>
        public void ShowOrders() { _chatOpen = false; _showArchive = false; _previewOrderId = ""; Refresh(); }
        public void ToggleArchive() { _chatOpen = false; _previewOrderId = ""; _showArchive = !_showArchive; Refresh(); }

        public void OpenFiles()
        {
            if (_desktop != null) _desktop.Open(ApplicationType.Files);
        }

        public void OpenLinkCheck()
        {
            if (_desktop != null) _desktop.Open(ApplicationType.Link);
        }

        public void OpenGuard()
        {
            if (_desktop != null) _desktop.Open(ApplicationType.Guard);
            // Guard is opened first and then asked to show the selected client's account.
            if (_guard != null) _guard.ShowSelectedClientAccount();
        }

        public void OpenPage()
        {
            if (_browser != null) _browser.OpenSelectedPage();
        }

        private void OnDestroy() { if (_nicknameInput != null) _nicknameInput.onValueChanged.RemoveListener(OnNicknameChanged); }
    }
}
