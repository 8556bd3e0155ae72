/*
 * Drives the task panel. It lists the active orders with a live deadline for each, and beside them
 * shows either the security-incident checklist or the objectives of the selected order plus a
 * report row. Refresh rebuilds every row from World on each call. RefreshTime only restyles rows
 * that Refresh recorded in _deadlineRows, so rows exist only after a Refresh. Goal and button
 * callbacks hand off to other applications: World gets the relevant order, file, link or session
 * selected first, and then the desktop opens the matching application.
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
    public class TasksApplication : OrderApplicationView
    {
        /// <summary>
        /// Links to other applications and panels; each is null-checked before use, so a missing
        /// reference just skips that hand-off.
        /// </summary>
        [SerializeField] private DesktopController _desktop;
        [SerializeField] private BrowserApplication _browser;
        [SerializeField] private HelpHubController _helpHub;
        [SerializeField] private GuardApplication _guard;
        [SerializeField] private NotesApplication _notes;
        [SerializeField] private SecurityIncidentController _incident;
        [SerializeField] private ListItemView _rowPrefab;
        [SerializeField] private Transform _ordersRoot;
        [SerializeField] private Transform _goalsRoot;
        [SerializeField] private TMP_Text _deadlineText;
        [SerializeField] private TMP_Text _loadText;
        [SerializeField] private Slider _progressBar;
        [SerializeField] private Button _chatButton;
        [SerializeField] private Button _helpButton;
        [SerializeField] private Button _inboxButton;
        [SerializeField] private TMP_Text _emptyText;
        /// <summary>
        /// Rows owned by this view, released by ListViewUtility.Clear at the start of every
        /// Refresh.
        /// </summary>
        private readonly List<ListItemView> _orderRows = new List<ListItemView>();
        private readonly List<ListItemView> _goalRows = new List<ListItemView>();
        /// <summary>
        /// Maps order Id to its list row so RefreshTime can update status text without rebuilding;
        /// cleared with the rows so removed orders stop being updated.
        /// </summary>
        private readonly Dictionary<string, ListItemView> _deadlineRows = new Dictionary<string, ListItemView>();
        protected override void Refresh()
        {
            // Rows are cleared before the World check, so a missing World leaves an empty panel
            // rather than stale rows.
            RefreshContext();
            ListViewUtility.Clear(_orderRows);
            ListViewUtility.Clear(_goalRows);
            _deadlineRows.Clear();
            if (World == null) return;
            // An incident overrides the order heading; an active selected order sets no label
            // here.
            if (World.Incident.IsActive) SetContext("Проверка собственного аккаунта");
            else if (Order == null || !Order.IsActive) SetContext("Текущие дела");
            // The "/ 3" is fixed text, not read from World.
            if (_loadText != null) _loadText.text = "Активных заказов: " + World.ActiveOrderCount + " / 3";
            var active = World.GetActiveOrders();
            foreach (var activeOrder in active)
            {
                var row = ListViewUtility.Create(_rowPrefab, _ordersRoot, _orderRows);
                // A row that could not be created is skipped and never enters _deadlineRows, so it
                // gets no timer updates.
                if (row == null) continue;
                // Status is left empty here; RefreshTime fills it at the end of this method.
                row.Setup(activeOrder.Data.Title, activeOrder.Data.ClientName + " / " + activeOrder.Data.Reward + " кр.", "", () => World.SelectOrder(activeOrder.Id));
                // Highlight needs the same instance as Order, not just an equal Id.
                row.SetSelected(ReferenceEquals(activeOrder, Order));
                _deadlineRows[activeOrder.Id] = row;
            }
            if (World.Incident.IsActive)
            {
                // Each incident goal's done flag is read from World.Incident; the sessions goal
                // also needs no foreign session to remain active.
                AddIncidentGoal("Проверить обращение о выплатах", World.Incident.OfficialHelpChecked, () => { if (_incident != null) _incident.CheckOfficialHelp(); });
                AddIncidentGoal("Сообщить о мошенничестве и заблокировать отправителя", World.Incident.Reported && World.Incident.Blocked, () => { if (_incident != null) _incident.OpenPanel(); });
                AddIncidentGoal("Проверить собственные сеансы и защиту", World.Incident.OwnSessionsReviewed && !World.Incident.ForeignSessionActive, () => { if (_incident != null) _incident.OpenOwnAccount(); });
                // Compromised adds two goals, so the checklist grows from 4 rows to 6, counting
                // the closing row.
                if (World.Incident.Stage == IncidentStage.Compromised)
                {
                    AddIncidentGoal("Заменить пароль после перехвата", World.Incident.PasswordReplaced, () => { if (_incident != null) _incident.OpenOwnAccount(); });
                    AddIncidentGoal("Проверить дополнительную защиту", World.Incident.SecondFactorReviewed, () => { if (_incident != null) _incident.OpenOwnAccount(); });
                }
                // Passes false, so this closing row always offers to open the panel.
                AddIncidentGoal("Завершить проверку и продолжить смену", false, () => { if (_incident != null) _incident.OpenPanel(); });
            }
            else if (Order != null && Order.IsActive)
            {
                // Captured so goal callbacks target this order even if the selection changes
                // later.
                var orderId = Order.Id;
                int done = 0;
                foreach (var goal in Order.Data.Objectives)
                {
                    bool complete = World.IsConditionMet(Order, goal.Condition);
                    if (complete) done++;
                    var row = ListViewUtility.Create(_rowPrefab, _goalsRoot, _goalRows);
                    if (row != null) row.Setup(goal.Text, "", complete ? "Выполнено" : "Открыть", () => OpenGoal(orderId, goal));
                }
                // Fraction of met objectives, e.g. 3 done of 4 gives 0.75.
                if (_progressBar != null) _progressBar.value = done / (float)Order.Data.Objectives.Count;
                var report = ListViewUtility.Create(_rowPrefab, _goalsRoot, _goalRows);
                // The report row shows the order status as its label and opens the client chat.
                if (report != null) report.Setup("Отправить отчёт", "Заключение и доказательства", GameText.Status(Order.Status), OpenChat);
            }
            // The chat, help and progress controls need an active order and no incident.
            bool hasOrder = Order != null && Order.IsActive && !World.Incident.IsActive;
            if (_chatButton != null) _chatButton.gameObject.SetActive(hasOrder);
            if (_helpButton != null) _helpButton.gameObject.SetActive(hasOrder);
            if (_inboxButton != null) _inboxButton.gameObject.SetActive(active.Count == 0 && !World.Incident.IsActive);
            if (_emptyText != null) _emptyText.gameObject.SetActive(!hasOrder && !World.Incident.IsActive);
            // Distinguishes having no orders at all from having orders with none selected.
            if (_emptyText != null) _emptyText.text = active.Count == 0 ? "Нет заказов в работе.\nНовые заявки — в HelpHub." : "Выбери заказ слева, чтобы открыть его задачи.";
            if (_progressBar != null) _progressBar.gameObject.SetActive(hasOrder);
            // Run last so the freshly built order rows get their deadline text straight away.
            RefreshTime();
        }

        /// <summary>
        /// Every incident row gets the same subtitle saying client deadlines are paused, and is
        /// added under the goals root.
        /// </summary>
        private void AddIncidentGoal(string text, bool done, System.Action action)
        {
            var row = ListViewUtility.Create(_rowPrefab, _goalsRoot, _goalRows);
            if (row != null) row.Setup(text, "Сроки клиентов приостановлены", done ? "Выполнено" : "Открыть", action);
        }
        /// <summary>
        /// Per-tick update. It colours each order row by time left: 20 s or less is red, 60 s or
        /// less is orange, and otherwise blue. For example, 45 s gives orange, and an inactive
        /// order is always blue.
        /// </summary>
        protected override void RefreshTime()
        {
            if (World == null) return;
            foreach (var row in _deadlineRows)
            {
                var order = World.GetOrder(row.Key);
                if (order != null && row.Value != null)
                {
                    double remaining = World.RemainingSeconds(order);
                    // Finished orders show their status instead of a countdown.
                    row.Value.SetStatus(order.IsTerminal ? GameText.Status(order.Status) : GameText.Remaining(remaining));
                    row.Value.SetStatusColor(order.IsActive && remaining <= 20 ? new Color(0.71f, 0.25f, 0.25f)
                        : order.IsActive && remaining <= 60 ? new Color(0.65f, 0.36f, 0.05f)
                        : new Color(0.16f, 0.39f, 0.91f));
                }
            }
            if (_deadlineText != null)
            {
                // Priority: the incident pause, then no active order (empty), then tutorial (no
                // deadline), else deadline clock, time left and fine.
                _deadlineText.text = World.Incident.IsActive ? "Сроки заказов приостановлены"
                    : Order == null || !Order.IsActive ? ""
                    : Order.Data.Kind == OrderKind.Tutorial ? "Без срока"
                    : "До " + World.DisplayClockAt(Order.DeadlineAt) + " / " + GameText.Remaining(World.RemainingSeconds(Order)) + " / штраф " + Order.Data.Fine + " кр.";
            }
        }
        /// <summary>
        /// Turns a goal into navigation. It selects the order, resolves the goal target to a file,
        /// link or session and selects it, then opens the goal's application.
        /// </summary>
        private void OpenGoal(string orderId, ObjectiveData goal)
        {
            World.SelectOrder(orderId);
            var order = World.GetOrder(orderId);
            // Null TargetId becomes empty so the key lookups below get a string.
            string target = goal.Condition.TargetId ?? "";
            if (goal.Condition.Type == ConditionType.EvidenceCollected)
                foreach (var evidence in order.Data.Evidence) if (evidence.Id == target) { target = evidence.SourceId; break; }
            // Separate checks, so an Id present in several collections is selected in each.
            if (order.Files.ContainsKey(target)) World.SelectFile(orderId, target);
            if (order.Links.ContainsKey(target)) World.SelectLink(orderId, target);
            if (order.Sessions.ContainsKey(target)) World.SelectSession(orderId, target);
            // The desktop opens first so the application-specific calls below act on an open
            // window.
            if (_desktop != null) _desktop.Open(goal.Application);
            if (goal.Application == ApplicationType.Guard && _guard != null) _guard.ShowClientAccount(orderId);
            if (goal.Application == ApplicationType.Browser && _browser != null)
            {
                // Other browser goals show whatever page the link selection above chose.
                if (goal.Condition.Type == ConditionType.TrustedPageViewed) _browser.OpenTrustedPage();
                else _browser.OpenSelectedPage();
            }
        }
        public void OpenChat()
        {
            // Does nothing without a selected order.
            if (Order == null) return;
            if (_desktop != null) _desktop.Open(ApplicationType.Browser);
            if (_browser != null) _browser.OpenHelpHub();
            if (_helpHub != null) _helpHub.OpenOrder(Order.Id);
        }
        public void OpenInbox()
        {
            if (_desktop != null) _desktop.Open(ApplicationType.Browser);
            if (_browser != null) _browser.OpenHelpHub();
            if (_helpHub != null) _helpHub.ShowOrders();
        }
        public void OpenHelp()
        {
            if (_desktop != null) _desktop.Open(ApplicationType.Notes);
            // Article precedence: an order with sessions gets "accounts", else links give "links",
            // else (including no order) "files".
            if (_notes != null) _notes.OpenArticle(Order != null && Order.Sessions.Count > 0 ? "accounts" : Order != null && Order.Links.Count > 0 ? "links" : "files");
        }
    }
}
