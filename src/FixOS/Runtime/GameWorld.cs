/*
 * Runs the rules of one session as a plain class. Its owner calls Tick with frame time, and the
 * interface calls the Try methods. Each Try method checks its preconditions in a fixed order, so
 * the first failing one supplies the refusal text; otherwise it changes state and ends in Done.
 * Done plays a sound and calls Changed, which recomputes every active order's status from its
 * objectives and raises StateChanged, the event GameSession uses to queue a save. Tick moves the
 * shared clock, finishes scans, holds or checks deadlines, releases the day's orders and starts
 * the incident. The constructor fills runtime objects from a save, and CreateSaveData copies them
 * back out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FixOS.Data;
using FixOS.Save;

namespace FixOS.Runtime
{
    /// <summary>
    /// The game's rules: clock, days and letters, inbox, work on orders, reports, store, tutorial
    /// and the own-account incident. The plain values live in a GameSaveData, so a save is that
    /// state plus the orders and the incident.
    /// </summary>
    public class GameWorld
    {
        /// <summary>
        /// Enforced only in CanAccept, which counts IsActive orders, so a fourth order can be
        /// accepted once one of three is settled.
        /// </summary>
        private const int MaxActiveOrders = 3;
        /// <summary>Seconds between two arrivals; the day's first order arrives when its inbox starts.</summary>
        private const double ArrivalInterval = 90;
        /// <summary>The incident starts on this day, this many seconds after the day's inbox started.</summary>
        private const int IncidentDay = 1;
        /// <summary>
        /// Measured from InboxStartedAt, not from the start of the day: if the inbox starts at 500
        /// s, the incident begins on the first tick at or after 620 s.
        /// </summary>
        private const double IncidentDelay = 120;
        /// <summary>
        /// A scan's length is fixed in StartScan, so buying the SSD later does not shorten a scan
        /// that is already running.
        /// </summary>
        private const double ScanSeconds = 1.5;
        private const double SsdScanSeconds = 0.5;
        /// <summary>Rating in tenths: 4,0 at the start, +0,1 per accepted report, -0,5 per expiry.</summary>
        private const int RatingStart = 40;
        /// <summary>
        /// The rating steps and its cap are in tenths: one accepted report adds 0,1 and one expiry
        /// takes 0,5. The rating is clamped to 0..RatingMax.
        /// </summary>
        private const int RatingReportStep = 1;
        private const int RatingExpiryStep = 5;
        private const int RatingMax = 50;
        /// <summary>
        /// Level is one plus whole hundreds of experience, so 250 experience gives level 3.
        /// </summary>
        private const int LevelStep = 100;
        /// <summary>
        /// The tutorial checklist reads this file of the tutorial order and this article id; the
        /// tutorial data must contain both.
        /// </summary>
        private const string TutorialFileId = "project";
        private const string TutorialArticleId = "files";
        private const string SupportName = "Поддержка HelpHub";
        private const string PausedMessage = "Игра на паузе";
        private const string IncidentMessage = "Сначала разберись с обращением о выплатах: сроки клиентов приостановлены";

        /// <summary>
        /// The live state. When a save is passed in, the world keeps and changes that same object
        /// rather than a copy. Its Orders and Incident lists are read only by the constructor;
        /// CreateSaveData rebuilds them from the runtime objects.
        /// </summary>
        private readonly GameSaveData _state;
        /// <summary>
        /// List order is arrival order: RevealArrivals spaces out the day's orders by their
        /// position here.
        /// </summary>
        private readonly List<OrderRuntime> _orders = new List<OrderRuntime>();

        /// <summary>
        /// Raised by Changed after every successful action and whenever Tick changes something; a
        /// tick that only moves the clock raises TimeChanged alone.
        /// </summary>
        public event Action StateChanged;
        /// <summary>
        /// Raised on every Tick that gets past its guards, so clocks and countdowns can redraw
        /// without a full state refresh.
        /// </summary>
        public event Action TimeChanged;
        public event Action<GameNotice> NoticeRaised;
        public event Action<OrderRuntime> OrderAccepted;
        public event Action<OrderRuntime> OrderSettled;
        public event Action<OrderRuntime, string> ScanCompleted;
        /// <summary>
        /// Actions report their sound through this event: Done raises it on success, and a rejected
        /// report raises an error sound.
        /// </summary>
        public event Action<SoundType> SoundRequested;

        /// <summary>
        /// A null save starts a new game: the tutorial is in the inbox with its client's first
        /// message. Orders missing from a save start fresh.
        /// </summary>
        public GameWorld(IEnumerable<OrderData> orders, GameSaveData save = null)
        {
            // A new game sets only these fields; every other value, including day, clock and inbox
            // start, takes the default from GameSaveData.
            _state = save ?? new GameSaveData
            {
                Nickname = "",
                SelectedOrderId = "",
                RatingTenths = RatingStart,
                Incident = new IncidentSaveData { SecondFactorEnabled = true }
            };
            // Each order is matched to its save entry by id. An order with no entry starts from
            // its data, so orders added after a save still appear.
            foreach (var data in orders)
            {
                var order = new OrderRuntime(data);
                _orders.Add(order);
                var saved = _state.Orders.Find(o => o.Id == data.Id);
                if (saved != null)
                {
                    // A restored order gets its chat only from the save; the initial message is
                    // not added again here.
                    Restore(order, saved);
                }
                else if (order.IsRevealed)
                {
                    // Only an order that OrderRuntime reveals from the start gets its client's
                    // first message now; other orders get theirs when RevealArrivals releases
                    // them.
                    order.IsUnread = true;
                    order.AddMessage(data.ClientName, data.InitialMessage);
                }
            }
            // The incident is copied field by field into the runtime object; its messages are
            // appended in saved order.
            var incident = _state.Incident;
            Incident.Stage = incident.Stage;
            Incident.Outcome = incident.Outcome;
            Incident.OfficialHelpChecked = incident.OfficialHelpChecked;
            Incident.Reported = incident.Reported;
            Incident.Blocked = incident.Blocked;
            Incident.OwnSessionsReviewed = incident.OwnSessionsReviewed;
            Incident.ForeignSessionActive = incident.ForeignSessionActive;
            Incident.PasswordReplaced = incident.PasswordReplaced;
            Incident.SecondFactorEnabled = incident.SecondFactorEnabled;
            Incident.SecondFactorReviewed = incident.SecondFactorReviewed;
            foreach (var message in incident.Messages)
                Incident.AddMessage(message.Sender, message.Text);
        }

        public int CurrentDay => _state.CurrentDay;
        /// <summary>
        /// Fixed at three; together with DayFinished it decides ShiftFinished and the refusal in
        /// TryStartNextDay.
        /// </summary>
        public int TotalDays => 3;
        public double ElapsedSeconds => _state.ElapsedSeconds;
        public bool IsPaused { get; private set; }
        public bool OpeningLetterRead => _state.OpeningLetterRead;
        /// <summary>
        /// The &amp;&amp; binds tighter than the ||, so the ending letter counts only once the
        /// shift is finished. Either letter being open stops Tick.
        /// </summary>
        public bool StoryLetterOpen => !_state.OpeningLetterRead || ShiftFinished && !_state.EndingLetterRead;

        /// <summary>
        /// Every order of the day has arrived and is completed or expired, and on the incident's
        /// day the incident is over.
        /// </summary>
        public bool DayFinished =>
            _orders.All(o => o.Data.Day != CurrentDay || o.IsRevealed && o.IsTerminal) &&
            (CurrentDay != IncidentDay || Incident.Stage == IncidentStage.Completed);

        /// <summary>
        /// Because Tick stops once DayFinished holds, the clock freezes at the end of each day
        /// until TryStartNextDay or, on the last day, for good.
        /// </summary>
        public bool ShiftFinished => CurrentDay >= TotalDays && DayFinished;
        public string Nickname => _state.Nickname;
        public bool IsRegistered => _state.Registered;
        public bool TutorialCompleted => _state.TutorialCompleted;
        public int Credits => _state.Credits;
        public int Experience => _state.Experience;
        /// <summary>
        /// Integer division: 199 experience is still level 2, 200 makes level 3.
        /// </summary>
        public int Level => 1 + _state.Experience / LevelStep;
        /// <summary>
        /// 42 tenths reads as 4.2.
        /// </summary>
        public double Rating => _state.RatingTenths / 10.0;
        public int TotalEarned => _state.TotalEarned;
        public int TotalFines => _state.TotalFines;
        public bool RAMOwned => _state.RAMOwned;
        public bool LinkProOwned => _state.LinkProOwned;
        public bool ArtistGiftOwned => _state.ArtistGiftOwned;
        public bool ArtistWallpaperSelected => _state.ArtistWallpaperSelected;
        public IReadOnlyList<OrderRuntime> Orders => _orders;
        public string SelectedOrderId => _state.SelectedOrderId;
        public OrderRuntime SelectedOrder => GetOrder(_state.SelectedOrderId);
        public int ActiveOrderCount => _orders.Count(o => o.IsActive);
        /// <summary>
        /// Unrevealed orders are left out, even if they are already marked unread.
        /// </summary>
        public int UnreadOrderCount => _orders.Count(o => o.IsRevealed && o.IsUnread);
        public SecurityIncidentRuntime Incident { get; } = new SecurityIncidentRuntime();

        /// <summary>
        /// The first step not yet done, in TutorialStep order; ExplainDeadlines waits for
        /// TryFinishTutorial.
        /// </summary>
        public TutorialStep CurrentTutorialStep
        {
            // Each array entry tells whether one step is done, and its index is the TutorialStep
            // value, so the enum order must match this list. Steps are not required to be done in
            // order.
            get
            {
                if (_state.TutorialCompleted) return TutorialStep.Completed;
                // Only the first tutorial order is used, and its file TutorialFileId is read
                // directly, so the tutorial data must contain that file.
                var tutorial = _orders.Find(o => o.Data.Kind == OrderKind.Tutorial);
                var file = tutorial.Files[TutorialFileId];
                // The last entry means buying the SSD is itself a tutorial step; CanBuyUpgrade
                // allows only the SSD before the tutorial is over.
                bool[] done =
                {
                    _state.OpenedApplications.Contains(ApplicationType.Browser),
                    _state.Registered,
                    tutorial.Status != OrderStatus.Available,
                    _state.OpenedApplications.Contains(ApplicationType.Tasks),
                    _state.OpenedApplications.Contains(ApplicationType.Files),
                    file.PropertiesViewed,
                    _state.ReadArticles.Contains(TutorialArticleId),
                    file.AnalysisCompleted,
                    tutorial.Data.RequiredEvidenceIds.All(tutorial.HasEvidence),
                    file.Location == FileLocation.Quarantine,
                    tutorial.Status == OrderStatus.Completed,
                    _state.SSDOwned
                };
                // IndexOf returns the first false entry. If the browser was opened and the profile
                // exists but the tutorial order is still Available, the step is (TutorialStep)2.
                // If every entry is true it returns -1, and the step becomes ExplainDeadlines.
                int step = Array.IndexOf(done, false);
                return step < 0 ? TutorialStep.ExplainDeadlines : (TutorialStep)step;
            }
        }

        /// <summary>
        /// Returns null for an unknown id; TryWork and CanAccept turn that into "not found"
        /// refusals.
        /// </summary>
        public OrderRuntime GetOrder(string id) => _orders.Find(o => o.Id == id);

        public List<OrderRuntime> GetActiveOrders() => _orders.FindAll(o => o.IsActive);

        /// <summary>
        /// The tutorial has no deadline, so it reads as +infinity ("Без срока").
        /// </summary>
        public double RemainingSeconds(OrderRuntime order) =>
            order.Data.Kind == OrderKind.Tutorial ? double.PositiveInfinity : order.DeadlineAt - _state.ElapsedSeconds;

        /// <summary>Every day starts at 19:00.</summary>
        public string DisplayClockAt(double elapsed) => GameText.Clock(elapsed - _state.DayStartedAt);

        /// <summary>
        /// Any value other than SSD, RAM and LinkPro reads the Planner flag, in step with the
        /// default branch of TryBuyUpgrade.
        /// </summary>
        public bool IsUpgradeOwned(UpgradeType upgrade)
        {
            switch (upgrade)
            {
                case UpgradeType.SSD: return _state.SSDOwned;
                case UpgradeType.RAM: return _state.RAMOwned;
                case UpgradeType.LinkPro: return _state.LinkProOwned;
                default: return _state.PlannerOwned;
            }
        }

        /// <summary>
        /// The same TargetId is looked up among files, links and sessions. A missing target leaves
        /// that lookup null, and any condition on it reads false.
        /// </summary>
        public bool IsConditionMet(OrderRuntime order, ConditionData condition)
        {
            // A null TargetId becomes the empty key, so conditions that name no target look up ""
            // and find nothing.
            var target = condition.TargetId ?? "";
            order.Files.TryGetValue(target, out var file);
            order.Links.TryGetValue(target, out var link);
            order.Sessions.TryGetValue(target, out var session);
            switch (condition.Type)
            {
                case ConditionType.FilePropertiesViewed: return file?.PropertiesViewed == true;
                case ConditionType.FileScanned: return file?.AnalysisCompleted == true;
                case ConditionType.FileQuarantined: return file?.Location == FileLocation.Quarantine;
                case ConditionType.FileAvailable: return file?.Location == FileLocation.Available;
                case ConditionType.LinkAnalyzed: return link?.Analyzed == true;
                case ConditionType.LinkPageViewed: return link?.PageViewed == true;
                case ConditionType.TrustedPageViewed: return link?.TrustedPageViewed == true;
                // Evidence, session review, password and second factor conditions read order-level
                // state; the first uses the target only as an evidence id.
                case ConditionType.EvidenceCollected: return order.HasEvidence(target);
                case ConditionType.SessionsReviewed: return order.SessionsReviewed;
                // True only after the owner was asked and the session is not the owner's, the same
                // pair of facts TryRevokeSession requires.
                case ConditionType.ForeignSessionConfirmed: return session != null && session.OwnerAsked && !session.Data.BelongsToOwner;
                // Compared with false rather than negated, so a missing session gives null and the
                // condition stays unmet.
                case ConditionType.SessionRevoked: return session?.IsActive == false;
                case ConditionType.PasswordChanged: return order.PasswordChanged;
                // Any other condition type falls through to the second-factor flag.
                default: return order.SecondFactorEnabled;
            }
        }

        /// <summary>
        /// FixLink Pro: compares the host of the sent link with the real service's host; a
        /// subdomain of the real host counts as the same.
        /// </summary>
        public string CompareLinkDomains(LinkData link)
        {
            // Host falls back to the raw string when the text is not an absolute URI, so a bare
            // host name still compares.
            string sent = Host(link.Url), real = Host(link.TrustedUrl);
            // The leading dot means a sent host x.y.z matches the real host y.z, while a host that
            // only ends in the same letters, such as xy.z, does not. The plain equality is
            // case-sensitive; the suffix check is not.
            bool same = sent == real || sent.EndsWith("." + real, StringComparison.OrdinalIgnoreCase);
            return "FixLink Pro: домен ссылки " + sent + ", домен " + link.ServiceName + " — " + real + ".\n" +
                (same ? "Домены совпадают." : "Домены не совпадают: ссылка ведёт не на настоящий сервис.");
        }

        /// <summary>
        /// Returns the URI's host for an absolute address and the input unchanged otherwise.
        /// </summary>
        private static string Host(string url) => Uri.TryCreate(url, UriKind.Absolute, out var uri) ? uri.Host : url;

        /// <summary>
        /// Moves the clock while not paused, no letter is open and the day is not finished:
        /// scans, deadlines (held while the incident lasts), arrivals and the incident's start.
        /// </summary>
        public void Tick(double seconds)
        {
            // A zero or negative step is ignored, and so is time while paused, while a story
            // letter is open or after the day is finished; ElapsedSeconds never moves in those
            // states.
            if (seconds <= 0 || IsPaused || StoryLetterOpen || DayFinished) return;
            _state.ElapsedSeconds += seconds;
            bool changed = false;
            foreach (var order in _orders)
            {
                // Scans advance on files of every order, accepted or not, as long as a scan was
                // started and has not finished.
                foreach (var file in order.Files.Values)
                {
                    if (!file.AnalysisStarted || file.AnalysisCompleted) continue;
                    // Clamped to the duration: with a 1.5 s scan and 1.0 s ticks, the first tick
                    // leaves 1.0 and the second gives min(1.5, 2.0) = 1.5 and finishes the scan.
                    file.AnalysisElapsed = Math.Min(file.AnalysisDuration, file.AnalysisElapsed + seconds);
                    if (file.AnalysisElapsed < file.AnalysisDuration) continue;
                    file.AnalysisCompleted = true;
                    changed = true;
                    ScanCompleted?.Invoke(order, file.Data.Id);
                    Notify("Файл проверен", file.Data.Name + ": " + (file.Data.IsDangerous
                        ? "обнаружено опасное поведение" : "известных угроз не обнаружено"), NoticeType.Info, order.Id);
                }
                // Deadlines apply only to accepted, unsettled orders. The tutorial is skipped
                // because RemainingSeconds reports it as infinite.
                if (!order.IsActive || order.Data.Kind == OrderKind.Tutorial) continue;
                // Pushing the deadline forward by the same step keeps the remaining time constant:
                // at 100 s with a deadline of 300 s, a 0.5 s tick gives 100.5 s and 300.5 s, so
                // 200 s remain.
                if (Incident.IsActive) order.DeadlineAt += seconds;
                else changed |= CheckDeadline(order);
            }
            // Arrivals are checked on every tick after deadlines, so an order can arrive on the
            // same tick as another one expires.
            changed |= RevealArrivals();
            // The incident starts once, on IncidentDay only, after the inbox has started and
            // IncidentDelay seconds have passed since then. Moving to Verification is what holds
            // every deadline from the next tick on.
            if (CurrentDay == IncidentDay && Incident.Stage == IncidentStage.NotStarted &&
                _state.InboxStartedAt >= 0 && _state.ElapsedSeconds >= _state.InboxStartedAt + IncidentDelay)
            {
                Incident.Stage = IncidentStage.Verification;
                Incident.AddMessage(SupportName, "Здравствуйте! На вашем профиле временно ограничены выплаты. Чтобы снять ограничение, пришлите код входа, который сейчас придёт вам в сообщении.");
                Notify("Обращение о выплатах", "Поддержка HelpHub просит код входа. Сроки клиентов приостановлены до конца проверки.", NoticeType.Error);
                changed = true;
            }
            // Fired on every passing tick, even when nothing else changed; Changed and a queued
            // save follow only when something did.
            TimeChanged?.Invoke();
            if (changed) Changed();
        }

        /// <summary>
        /// Warns once at 2 min (with the Planner), 1 min and 20 s; only the nearest warning due is
        /// shown and it covers the earlier ones. At the deadline the order expires.
        /// </summary>
        private bool CheckDeadline(OrderRuntime order)
        {
            // Called only for active orders that are not the tutorial and only while no incident
            // runs, so the remaining time here is finite.
            double remaining = RemainingSeconds(order);
            if (remaining <= 0)
            {
                // Expiry settles the order: the fine is charged even if Credits go below zero, and
                // the rating falls by RatingExpiryStep, never below 0.
                order.Status = OrderStatus.Expired;
                order.SettlementApplied = true;
                _state.Credits -= order.Data.Fine;
                _state.TotalFines += order.Data.Fine;
                _state.RatingTenths = Math.Max(0, _state.RatingTenths - RatingExpiryStep);
                OrderSettled?.Invoke(order);
                Notify("Заказ просрочен", "«" + order.Data.Title + "»: штраф " + order.Data.Fine + " кр., рейтинг снижен", NoticeType.Error, order.Id);
            }
            else if (remaining <= 20 && !order.WarnedTwentySeconds)
                order.WarnedTwentySeconds = order.WarnedMinute = order.WarnedTwoMinutes = Warn(order, "осталось 20 секунд");
            else if (remaining <= 60 && !order.WarnedMinute)
                order.WarnedMinute = order.WarnedTwoMinutes = Warn(order, "осталась 1 минута");
            else if (remaining <= 120 && _state.PlannerOwned && !order.WarnedTwoMinutes)
                order.WarnedTwoMinutes = Warn(order, "осталось 2 минуты");
            else
                return false;
            // True after an expiry or a warning, so Tick calls Changed and a save is queued.
            return true;
        }

        private bool Warn(OrderRuntime order, string left)
        {
            Notify("Скоро срок", "«" + order.Data.Title + "»: " + left, NoticeType.Warning, order.Id);
            // Always true, which lets CheckDeadline set a warning flag and raise the notice in one
            // assignment.
            return true;
        }

        /// <summary>
        /// The day's orders (the tutorial aside) arrive in list order, one per interval.
        /// </summary>
        private bool RevealArrivals()
        {
            // A negative InboxStartedAt means no inbox has started yet, so nothing arrives;
            // TryFinishTutorial and TryStartNextDay set it.
            if (_state.InboxStartedAt < 0) return false;
            bool arrived = false;
            // The index counts every order of the day except the tutorial, revealed or not, so the
            // n-th order's arrival time stays fixed: the third one (index 2) arrives at
            // InboxStartedAt + 180 s.
            int index = 0;
            foreach (var order in _orders)
            {
                if (order.Data.Day != CurrentDay || order.Data.Kind == OrderKind.Tutorial) continue;
                // After a long step, every order whose time has passed is revealed in the same
                // call.
                if (!order.IsRevealed && _state.ElapsedSeconds >= _state.InboxStartedAt + index * ArrivalInterval)
                {
                    order.IsRevealed = order.IsUnread = arrived = true;
                    order.AddMessage(order.Data.ClientName, order.Data.InitialMessage);
                    Notify("Новый заказ", order.Data.ClientName + ": " + order.Data.Title, NoticeType.Info, order.Id);
                }
                index++;
            }
            return arrived;
        }

        public void SetPaused(bool paused)
        {
            // Calls Changed even when the value did not change, so listeners always get a refresh.
            IsPaused = paused;
            Changed();
        }

        public void ReadOpeningLetter()
        {
            _state.OpeningLetterRead = true;
            Changed();
        }

        public void ReadEndingLetter()
        {
            _state.EndingLetterRead = true;
            Changed();
        }

        public void MarkApplicationOpened(ApplicationType application)
        {
            // Repeats are ignored without raising StateChanged; the list feeds the tutorial
            // checklist.
            if (_state.OpenedApplications.Contains(application)) return;
            _state.OpenedApplications.Add(application);
            Changed();
        }

        public void ReadArticle(string id)
        {
            // Repeats are ignored; the tutorial step reads the article TutorialArticleId from this
            // list.
            if (_state.ReadArticles.Contains(id)) return;
            _state.ReadArticles.Add(id);
            Changed();
        }

        public void MarkOrderRead(string id)
        {
            var order = GetOrder(id);
            // Already read orders do not raise StateChanged again.
            if (!order.IsUnread) return;
            order.IsUnread = false;
            Changed();
        }

        public void SelectOrder(string id)
        {
            // Stores the id as given; SelectedOrder looks it up on each read and is null for an
            // unknown id.
            _state.SelectedOrderId = id;
            Changed();
        }

        public void SelectFile(string orderId, string fileId)
        {
            GetOrder(orderId).SelectedFileId = fileId;
            Changed();
        }

        public void SelectLink(string orderId, string linkId)
        {
            GetOrder(orderId).SelectedLinkId = linkId;
            Changed();
        }

        public void SelectSession(string orderId, string sessionId)
        {
            GetOrder(orderId).SelectedSessionId = sessionId;
            Changed();
        }

        /// <summary>
        /// Checks run in order: existing profile, blank nickname, unique password, then second
        /// factor. The stored nickname is trimmed and signs the player's chat messages.
        /// </summary>
        public bool TryRegister(string nickname, bool uniquePassword, bool secondFactor, out string message)
        {
            if (_state.Registered) return Refuse("Профиль уже создан", out message);
            if (string.IsNullOrWhiteSpace(nickname)) return Refuse("Укажи ник для профиля", out message);
            if (!uniquePassword) return Refuse("Создай уникальный пароль для HelpHub", out message);
            if (!secondFactor) return Refuse("Включи подтверждение входа", out message);
            _state.Nickname = nickname.Trim();
            _state.Registered = true;
            return Done(SoundType.Success, out message, "Профиль создан. Добро пожаловать, " + _state.Nickname + "!");
        }

        public bool CanAccept(OrderRuntime order, out string reason)
        {
            // The first failing check supplies the reason and an empty reason means the order can
            // be accepted. A paused game during the incident reports the pause, because pause is
            // checked first.
            reason = order == null || !order.IsRevealed ? "Заказ не найден"
                : !_state.Registered ? "Сначала создай профиль на HelpHub"
                : order.Status != OrderStatus.Available ? "Заказ уже принят"
                : IsPaused ? PausedMessage
                : Incident.IsActive ? IncidentMessage
                : ActiveOrderCount >= MaxActiveOrders ? "Можно взять до трёх дел. Сначала сдай одно из текущих"
                : "";
            return reason.Length == 0;
        }

        /// <summary>
        /// The deadline starts now (the tutorial has none); the order becomes the selected one.
        /// </summary>
        public bool TryAcceptOrder(string id, out string message)
        {
            // CanAccept also handles a null order, so an unknown id is refused with "not found".
            var order = GetOrder(id);
            if (!CanAccept(order, out message)) return false;
            order.Status = OrderStatus.InProgress;
            order.IsUnread = false;
            order.AcceptedAt = _state.ElapsedSeconds;
            // Accepted at 200 s with a 300 s duration, the deadline is 500 s. The tutorial keeps
            // its stored deadline, which RemainingSeconds ignores.
            if (order.Data.Kind != OrderKind.Tutorial) order.DeadlineAt = _state.ElapsedSeconds + order.Data.DurationSeconds;
            _state.SelectedOrderId = id;
            // Raised before Changed, so listeners see InProgress even when Changed then finds all
            // objectives met and marks the order ReadyToReport at once.
            OrderAccepted?.Invoke(order);
            Changed();
            return true;
        }

        public bool TryViewProperties(string orderId, string fileId, out string message)
        {
            if (!TryFile(orderId, fileId, out var file, out message)) return false;
            // Repeat views still succeed and play the sound; viewing properties is one way to
            // unlock quarantine.
            file.PropertiesViewed = true;
            return Done(SoundType.PageOpen, out message);
        }

        /// <summary>
        /// A file goes to quarantine only once it was inspected (properties or analysis).
        /// </summary>
        public bool TryMoveFile(string orderId, string fileId, FileLocation location, out string message)
        {
            if (!TryFile(orderId, fileId, out var file, out message)) return false;
            // Only moving into quarantine needs a prior inspection; the trash and restoring back
            // to Available are always allowed.
            if (location == FileLocation.Quarantine && !file.PropertiesViewed && !file.AnalysisCompleted)
                return Refuse("Сначала изучи файл: свойства или анализ", out message);
            file.Location = location;
            // The sound follows the target: quarantine, trash, and every other location uses the
            // restore sound.
            return Done(location == FileLocation.Quarantine ? SoundType.Quarantine
                : location == FileLocation.Trash ? SoundType.FileTrash : SoundType.FileRestore, out message);
        }

        public bool TryStartScan(string orderId, string fileId, out string message)
        {
            if (!TryFile(orderId, fileId, out var file, out message)) return false;
            // A trashed file must be moved out first; quarantine does not block a scan.
            if (file.Location == FileLocation.Trash) return Refuse("Файл в корзине: сначала восстанови его", out message);
            // A file is scanned at most once; StartScan has no restart path.
            if (file.AnalysisStarted || file.AnalysisCompleted) return Refuse("Этот файл уже проверен или проверяется", out message);
            StartScan(file);
            return Done(SoundType.ScanStart, out message);
        }

        /// <summary>
        /// With the RAM, every file that is not in the trash and not yet scanned starts at once.
        /// </summary>
        public bool TryStartBatchScan(string orderId, out string message)
        {
            if (!TryWork(orderId, out var order, out message)) return false;
            if (!_state.RAMOwned) return Refuse("Проверка всех файлов доступна с модулем RAM", out message);
            // Picks the same files TryStartScan would accept, and the list is built before any
            // scan starts.
            var waiting = order.Files.Values.Where(f => !f.AnalysisStarted && !f.AnalysisCompleted && f.Location != FileLocation.Trash).ToList();
            // When nothing is waiting the call refuses, so no sound plays and no save is queued.
            if (waiting.Count == 0) return Refuse("Все файлы уже проверены или проверяются", out message);
            waiting.ForEach(StartScan);
            return Done(SoundType.ScanStart, out message);
        }

        private void StartScan(FileRuntime file)
        {
            file.AnalysisStarted = true;
            file.AnalysisElapsed = 0;
            // The duration is chosen now, from whether the SSD is owned at this moment; Tick then
            // advances AnalysisElapsed toward it.
            file.AnalysisDuration = _state.SSDOwned ? SsdScanSeconds : ScanSeconds;
        }

        public bool TryAnalyzeLink(string orderId, string linkId, out string message)
        {
            if (!TryLink(orderId, linkId, out var link, out message)) return false;
            link.Analyzed = true;
            return Done(SoundType.LinkChecked, out message);
        }

        public bool TryViewPage(string orderId, string linkId, bool trusted, out string message)
        {
            if (!TryLink(orderId, linkId, out var link, out message)) return false;
            // The trusted flag picks which page was seen: the real service's page or the page
            // behind the sent link.
            if (trusted) link.TrustedPageViewed = true;
            else link.PageViewed = true;
            return Done(SoundType.PageOpen, out message);
        }

        /// <summary>
        /// Called whenever a client account is shown, so a review that is not due is no mistake
        /// and refuses with an empty message.
        /// </summary>
        public bool TryReviewSessions(string orderId, out string message)
        {
            // Any failure, including a paused game or an active incident, becomes a silent refusal
            // with an empty message, so callers can ignore it.
            if (!TryWork(orderId, out var order, out message) || order.SessionsReviewed)
                return Refuse("", out message);
            order.SessionsReviewed = true;
            return Done(SoundType.PageOpen, out message);
        }

        /// <summary>
        /// The question and the owner's reply go into the order chat.
        /// </summary>
        public bool TryAskAboutSession(string orderId, string sessionId, out string message)
        {
            if (!TrySession(orderId, sessionId, out var order, out var session, out message)) return false;
            session.OwnerAsked = true;
            // The player's question comes first and the client's reply second, both added at once.
            order.AddMessage(_state.Nickname, "Вход " + session.Data.Device + " (" + session.Data.LastActivity + ") — это вы?");
            order.AddMessage(order.Data.ClientName, session.Data.OwnerReply);
            return Done(SoundType.Message, out message);
        }

        /// <summary>
        /// Only a session the owner was asked about and did not confirm can be ended.
        /// </summary>
        public bool TryRevokeSession(string orderId, string sessionId, out string message)
        {
            if (!TrySession(orderId, sessionId, out _, out var session, out message)) return false;
            // Asking comes first; then a session the data marks as the owner's is refused even
            // after asking.
            if (!session.OwnerAsked) return Refuse("Сначала уточни этот вход у клиента", out message);
            if (session.Data.BelongsToOwner) return Refuse("Этот вход клиент подтвердил как свой", out message);
            session.IsActive = false;
            return Done(SoundType.SessionRevoked, out message);
        }

        /// <summary>
        /// Sets a flag with no other check, and repeat calls still succeed; the PasswordChanged
        /// condition reads it.
        /// </summary>
        public bool TryChangePassword(string orderId, out string message)
        {
            if (!TryWork(orderId, out var order, out message)) return false;
            order.PasswordChanged = true;
            return Done(SoundType.ProtectionUpdated, out message);
        }

        public bool TrySetSecondFactor(string orderId, bool enabled, out string message)
        {
            if (!TryWork(orderId, out var order, out message)) return false;
            // Can switch the factor off as well as on; the default condition type reads the
            // current value.
            order.SecondFactorEnabled = enabled;
            return Done(SoundType.ProtectionUpdated, out message);
        }

        /// <summary>
        /// Evidence is collected once the check it rests on is done.
        /// </summary>
        public bool TryCollectEvidence(string orderId, string evidenceId, out string message)
        {
            if (!TryWork(orderId, out var order, out message)) return false;
            // Checked before the condition, so a duplicate is reported as a duplicate even if its
            // check were later undone.
            if (order.HasEvidence(evidenceId)) return Refuse("Этот факт уже в материалах отчёта", out message);
            // The evidence is found by id among the order's data, and its own condition must hold
            // now, through the same IsConditionMet the objectives use.
            if (!IsConditionMet(order, order.Data.Evidence.First(e => e.Id == evidenceId).Condition))
                return Refuse("Факт ещё не подтверждён: сначала выполни проверку", out message);
            order.CollectEvidence(evidenceId);
            return Done(SoundType.Evidence, out message);
        }

        /// <summary>
        /// Only collected evidence can be selected for the report; deselecting is always allowed.
        /// </summary>
        public bool TrySelectEvidence(string orderId, string evidenceId, bool selected, out string message)
        {
            if (!TryWork(orderId, out var order, out message)) return false;
            // Only turning a fact on needs it collected; turning it off always succeeds.
            if (selected && !order.HasEvidence(evidenceId)) return Refuse("Сначала добавь этот факт в материалы отчёта", out message);
            order.SelectEvidence(evidenceId, selected);
            return Done(SoundType.Click, out message);
        }

        public bool TrySelectConclusion(string orderId, ReportConclusion conclusion, out string message)
        {
            if (!TryWork(orderId, out var order, out message)) return false;
            // Any value is taken, None included; TrySubmitReport refuses None.
            order.SelectedConclusion = conclusion;
            return Done(SoundType.Click, out message);
        }

        /// <summary>
        /// Accepted when a conclusion is chosen, every goal is met, every required evidence is
        /// collected and selected, and the conclusion is the correct one; then the order is paid.
        /// </summary>
        public bool TrySubmitReport(string orderId, out string message)
        {
            if (!TryWork(orderId, out var order, out message)) return false;
            // The first unmet objective, in data order, is the one named in the refusal.
            var goal = order.Data.Objectives.FirstOrDefault(g => !IsConditionMet(order, g.Condition));
            // A required fact counts only when it is both collected and selected; the refusal says
            // which of the two is missing.
            var evidence = order.Data.Evidence.FirstOrDefault(e => order.Data.RequiredEvidenceIds.Contains(e.Id) &&
                !(order.HasEvidence(e.Id) && order.IsEvidenceSelected(e.Id)));
            // Reasons are checked in this order: no conclusion, open goal, missing evidence, then
            // a wrong conclusion. A wrong conclusion is reported only once everything else is in
            // place, and a rejection costs nothing.
            message = order.SelectedConclusion == ReportConclusion.None ? "Выбери заключение"
                : goal != null ? "Не выполнена проверка: " + goal.Text
                : evidence != null ? (order.HasEvidence(evidence.Id) ? "Отметь в отчёте доказательство: " : "Не собрано доказательство: ") + evidence.Text
                : order.SelectedConclusion != order.Data.CorrectConclusion ? "Заключение не подтверждается доказательствами. Сверь его с результатами проверки"
                : "";
            if (message.Length > 0)
            {
                // A rejected report plays the error sound but does not call Changed, so no save is
                // queued.
                SoundRequested?.Invoke(SoundType.Error);
                return false;
            }
            order.Status = OrderStatus.Completed;
            order.SettlementApplied = true;
            _state.Credits += order.Data.Reward;
            _state.TotalEarned += order.Data.Reward;
            _state.Experience += order.Data.Experience;
            // Capped at RatingMax: 49 tenths becomes 50, and 50 stays 50.
            _state.RatingTenths = Math.Min(RatingMax, _state.RatingTenths + RatingReportStep);
            // The portfolio client's thank-you carries a card: the artist wallpaper.
            if (order.Data.Kind == OrderKind.Portfolio) _state.ArtistGiftOwned = true;
            // The player's report line comes before the client's success message in the order
            // chat.
            order.AddMessage(_state.Nickname, "Отчёт: " + GameText.Conclusion(order.SelectedConclusion));
            order.AddMessage(order.Data.ClientName, order.Data.SuccessMessage);
            OrderSettled?.Invoke(order);
            Notify("Отчёт принят", "«" + order.Data.Title + "»: +" + order.Data.Reward + " кр., +" + order.Data.Experience + " опыта", NoticeType.Success, orderId);
            return Done(SoundType.Reward, out message);
        }

        /// <summary>
        /// Before the tutorial ends only the SSD can be bought.
        /// </summary>
        public bool CanBuyUpgrade(UpgradeType upgrade, out string reason)
        {
            // Reasons are checked in this order: already owned, tutorial not finished for anything
            // but the SSD, then price. Owning is checked before credits, so a bought upgrade never
            // reports a lack of credits.
            reason = IsUpgradeOwned(upgrade) ? "Уже установлено"
                : !_state.TutorialCompleted && upgrade != UpgradeType.SSD ? "Доступно после обучения"
                : _state.Credits < StoreCatalog.Price(upgrade) ? "Недостаточно кредитов"
                : "";
            return reason.Length == 0;
        }

        public bool TryBuyUpgrade(UpgradeType upgrade, out string message)
        {
            if (!CanBuyUpgrade(upgrade, out message)) return false;
            // The price is read again from StoreCatalog after CanBuyUpgrade; the flag set below is
            // the one IsUpgradeOwned reads.
            _state.Credits -= StoreCatalog.Price(upgrade);
            switch (upgrade)
            {
                case UpgradeType.SSD: _state.SSDOwned = true; break;
                case UpgradeType.RAM: _state.RAMOwned = true; break;
                case UpgradeType.LinkPro: _state.LinkProOwned = true; break;
                // Every other upgrade value is taken to be the Planner, as in IsUpgradeOwned.
                default: _state.PlannerOwned = true; break;
            }
            return Done(SoundType.Purchase, out message);
        }

        public bool TrySelectArtistWallpaper(out string message)
        {
            // The gift flag is set only when a Portfolio order's report is accepted.
            if (!_state.ArtistGiftOwned) return Refuse("Открытку пока никто не прислал", out message);
            _state.ArtistWallpaperSelected = true;
            return Done(SoundType.Success, out message);
        }

        /// <summary>
        /// Ends the tutorial at its last step and starts the day's inbox.
        /// </summary>
        public bool TryFinishTutorial(out string message)
        {
            // The tutorial can end only after every checklist entry is true, and then only once:
            // afterwards the step reads Completed.
            if (CurrentTutorialStep != TutorialStep.ExplainDeadlines)
                return Refuse(_state.TutorialCompleted ? "Обучение уже пройдено" : "Сначала выполни текущий шаг обучения", out message);
            _state.TutorialCompleted = true;
            // Starting the inbox here enables arrivals and the incident timer: finished at 500 s,
            // the first order arrives on the next tick, the second at 590 s.
            _state.InboxStartedAt = _state.ElapsedSeconds;
            return Done(SoundType.Success, out message);
        }

        public bool TryStartNextDay(out string message)
        {
            // DayFinished is checked first, so on an unfinished last day the refusal names the
            // unfinished day.
            if (!DayFinished) return Refuse("День ещё не завершён", out message);
            if (ShiftFinished) return Refuse("Это был последний день смены", out message);
            _state.CurrentDay++;
            // Both marks move to now: the displayed clock starts the new day again, and the day's
            // first order arrives on the next tick.
            _state.DayStartedAt = _state.InboxStartedAt = _state.ElapsedSeconds;
            return Done(SoundType.Boot, out message);
        }

        public bool TryQuestionSupport(out string message)
        {
            // Every incident action goes through TryIncident, which needs the game unpaused and
            // the incident active.
            if (!TryIncident(out message)) return false;
            if (Incident.Blocked) return Refuse("Отправитель заблокирован", out message);
            // The incident opens with one support message, so any second message means a question
            // was asked or the code was shared; only one question is possible.
            if (Incident.Messages.Count > 1) return Refuse("Поддержка уже ответила на вопрос", out message);
            Incident.AddMessage(_state.Nickname, "Зачем поддержке код входа? Его же нельзя никому сообщать.");
            Incident.AddMessage(SupportName, "Это стандартная проверка выплат. Без кода ограничение не снять, поторопитесь.");
            return Done(SoundType.Message, out message);
        }

        /// <summary>
        /// Sharing the code compromises the account: a foreign session appears and the second
        /// factor is turned off.
        /// </summary>
        public bool TryShareIncidentCode(out string message)
        {
            if (!TryIncident(out message)) return false;
            // The code can be shared only while the incident is in Verification and the sender is
            // neither reported nor blocked.
            if (Incident.Stage != IncidentStage.Verification || Incident.Reported || Incident.Blocked)
                return Refuse("Чат с отправителем закрыт", out message);
            // Compromise adds three checks to CanFinishIncident: ending the foreign session,
            // replacing the password and reviewing protection.
            Incident.Stage = IncidentStage.Compromised;
            Incident.ForeignSessionActive = true;
            Incident.SecondFactorEnabled = false;
            Incident.AddMessage(_state.Nickname, "Код входа: 482 915");
            Incident.AddMessage(SupportName, "Спасибо, проверка запущена.");
            return Done(SoundType.SecurityAlert, out message);
        }

        public bool TryReportSupport(out string message)
        {
            if (!TryIncident(out message)) return false;
            // A second report is refused; blocking, by contrast, may be repeated.
            if (Incident.Reported) return Refuse("О мошенничестве уже сообщено", out message);
            Incident.Reported = true;
            return Done(SoundType.Success, out message);
        }

        public bool TryBlockSupport(out string message)
        {
            if (!TryIncident(out message)) return false;
            Incident.Blocked = true;
            return Done(SoundType.ProtectionUpdated, out message);
        }

        public bool TryCheckOfficialHelp(out string message)
        {
            if (!TryIncident(out message)) return false;
            Incident.OfficialHelpChecked = true;
            return Done(SoundType.PageOpen, out message);
        }

        /// <summary>
        /// Called whenever the own account is shown, so a review that is not due is no mistake
        /// and refuses with an empty message.
        /// </summary>
        public bool TryReviewOwnSessions(out string message)
        {
            // Checks pause and the incident directly instead of through TryIncident, so a review
            // that is not due refuses silently with an empty message.
            if (IsPaused || !Incident.IsActive || Incident.OwnSessionsReviewed) return Refuse("", out message);
            Incident.OwnSessionsReviewed = true;
            return Done(SoundType.PageOpen, out message);
        }

        public bool TryRevokeOwnForeignSession(out string message)
        {
            if (!TryIncident(out message)) return false;
            // The foreign session exists only after the code was shared; before that there is
            // nothing to end.
            if (!Incident.ForeignSessionActive) return Refuse("Чужих сеансов нет", out message);
            Incident.ForeignSessionActive = false;
            return Done(SoundType.SessionRevoked, out message);
        }

        public bool TryChangeOwnPassword(out string message)
        {
            if (!TryIncident(out message)) return false;
            // Needed only in the compromised path; in the prevented path it refuses.
            if (Incident.Stage != IncidentStage.Compromised) return Refuse("Код никто не получил: пароль менять не нужно", out message);
            Incident.PasswordReplaced = true;
            return Done(SoundType.ProtectionUpdated, out message);
        }

        /// <summary>
        /// Reviewing the protection after the compromise turns the second factor back on.
        /// </summary>
        public bool TryReviewOwnProtection(out string message)
        {
            if (!TryIncident(out message)) return false;
            if (Incident.Stage != IncidentStage.Compromised) return Refuse("Защиту никто не менял", out message);
            // Marks the review done and switches the second factor back on, reversing
            // TryShareIncidentCode.
            Incident.SecondFactorReviewed = Incident.SecondFactorEnabled = true;
            return Done(SoundType.ProtectionUpdated, out message);
        }

        /// <summary>
        /// Says the first check still open, in the order of the Tasks checklist.
        /// </summary>
        public bool CanFinishIncident(out string reason)
        {
            bool compromised = Incident.Stage == IncidentStage.Compromised;
            // Reporting and blocking form one step here, so either one missing gives the same
            // reason. In the prevented path the checklist ends after the own sessions; a
            // compromised incident also needs the foreign session ended, the password replaced and
            // protection reviewed.
            reason = !Incident.IsActive ? "Сейчас нет обращения для проверки"
                : !Incident.OfficialHelpChecked ? "Проверь обращение через центр помощи HelpHub"
                : !Incident.Reported || !Incident.Blocked ? "Сообщи о мошенничестве и заблокируй отправителя"
                : !Incident.OwnSessionsReviewed ? "Проверь собственные сеансы"
                : Incident.ForeignSessionActive ? "Заверши чужой сеанс в своём аккаунте"
                : compromised && !Incident.PasswordReplaced ? "Замени пароль после перехвата"
                : compromised && !Incident.SecondFactorReviewed ? "Проверь дополнительную защиту"
                : "";
            return reason.Length == 0;
        }

        public bool TryFinishIncident(out string message)
        {
            // CanFinishIncident does not look at pause, so the pause is checked here first.
            if (IsPaused) return Refuse(PausedMessage, out message);
            if (!CanFinishIncident(out message)) return false;
            // The outcome depends only on whether the code was shared: Recovered after compromise,
            // Prevented otherwise.
            bool recovered = Incident.Stage == IncidentStage.Compromised;
            Incident.Outcome = recovered ? IncidentOutcome.Recovered : IncidentOutcome.Prevented;
            // Completed lets DayFinished pass on IncidentDay; the notice tells the player
            // deadlines run again.
            Incident.Stage = IncidentStage.Completed;
            Notify("Аккаунт защищён", (recovered ? "Доступ восстановлен." : "Перехват предотвращён.") + " Сроки клиентов снова идут.", NoticeType.Success);
            return Done(SoundType.Success, out message);
        }

        /// <summary>
        /// Work on an order needs it accepted and unfinished, the game running and no incident.
        /// </summary>
        private bool TryWork(string orderId, out OrderRuntime order, out string message)
        {
            // Shared gate for all order work. The checks run in order: unknown order, order not in
            // progress, pause, then incident.
            order = GetOrder(orderId);
            message = order == null ? "Заказ не найден"
                : !order.IsActive ? "Заказ не в работе"
                : IsPaused ? PausedMessage
                : Incident.IsActive ? IncidentMessage
                : "";
            return message.Length == 0;
        }

        private bool TryFile(string orderId, string fileId, out FileRuntime file, out string message)
        {
            // Cleared before the gate so the out value is set on every path.
            file = null;
            if (!TryWork(orderId, out var order, out message)) return false;
            // When the file id is missing, Refuse sets the message and returns false, so one
            // expression covers both outcomes.
            return order.Files.TryGetValue(fileId, out file) || Refuse("Выбери файл", out message);
        }

        private bool TryLink(string orderId, string linkId, out LinkRuntime link, out string message)
        {
            link = null;
            if (!TryWork(orderId, out var order, out message)) return false;
            return order.Links.TryGetValue(linkId, out link) || Refuse("У заказа нет такой ссылки", out message);
        }

        private bool TrySession(string orderId, string sessionId, out OrderRuntime order, out SessionRuntime session, out string message)
        {
            session = null;
            if (!TryWork(orderId, out order, out message)) return false;
            return order.Sessions.TryGetValue(sessionId, out session) || Refuse("Выбери сеанс", out message);
        }

        private bool TryIncident(out string message)
        {
            // Pause is checked before the incident, so a paused game reports the pause even when
            // no incident runs.
            message = IsPaused ? PausedMessage : !Incident.IsActive ? "Сейчас нет обращения для проверки" : "";
            return message.Length == 0;
        }

        /// <summary>
        /// Always false, so callers can refuse and return in one statement.
        /// </summary>
        private static bool Refuse(string reason, out string message)
        {
            message = reason;
            return false;
        }

        /// <summary>
        /// Every successful action ends here: the message defaults to empty, the sound is
        /// requested, and Changed refreshes statuses and raises StateChanged.
        /// </summary>
        private bool Done(SoundType sound, out string message, string text = "")
        {
            message = text;
            SoundRequested?.Invoke(sound);
            Changed();
            return true;
        }

        /// <summary>
        /// An empty order id marks a notice that belongs to no order, such as the incident notices.
        /// </summary>
        private void Notify(string title, string text, NoticeType type, string orderId = "")
        {
            NoticeRaised?.Invoke(new GameNotice(title, text, type, orderId));
        }

        /// <summary>
        /// An active order reads ReadyToReport once all its goals are met.
        /// </summary>
        private void Changed()
        {
            // Runs after every change so that statuses are current before StateChanged listeners
            // run. An undone goal, such as a file moved out of quarantine, drops ReadyToReport
            // back to InProgress.
            foreach (var order in _orders)
            {
                if (order.IsActive)
                    order.Status = order.Data.Objectives.All(g => IsConditionMet(order, g.Condition))
                        ? OrderStatus.ReadyToReport : OrderStatus.InProgress;
            }
            StateChanged?.Invoke();
        }

        /// <summary>
        /// Builds a new object with copied lists, so the snapshot shares no lists with the live
        /// state or the runtime objects.
        /// </summary>
        public GameSaveData CreateSaveData()
        {
            return new GameSaveData
            {
                CurrentDay = _state.CurrentDay,
                DayStartedAt = _state.DayStartedAt,
                OpeningLetterRead = _state.OpeningLetterRead,
                EndingLetterRead = _state.EndingLetterRead,
                InboxStartedAt = _state.InboxStartedAt,
                Nickname = _state.Nickname,
                ElapsedSeconds = _state.ElapsedSeconds,
                Credits = _state.Credits,
                Experience = _state.Experience,
                RatingTenths = _state.RatingTenths,
                TotalEarned = _state.TotalEarned,
                TotalFines = _state.TotalFines,
                Registered = _state.Registered,
                TutorialCompleted = _state.TutorialCompleted,
                SSDOwned = _state.SSDOwned,
                RAMOwned = _state.RAMOwned,
                LinkProOwned = _state.LinkProOwned,
                PlannerOwned = _state.PlannerOwned,
                ArtistGiftOwned = _state.ArtistGiftOwned,
                ArtistWallpaperSelected = _state.ArtistWallpaperSelected,
                SelectedOrderId = _state.SelectedOrderId,
                OpenedApplications = new List<ApplicationType>(_state.OpenedApplications),
                ReadArticles = new List<string>(_state.ReadArticles),
                Orders = _orders.Select(o => new OrderSaveData
                {
                    Id = o.Id,
                    Status = o.Status,
                    IsRevealed = o.IsRevealed,
                    IsUnread = o.IsUnread,
                    AcceptedAt = o.AcceptedAt,
                    DeadlineAt = o.DeadlineAt,
                    SettlementApplied = o.SettlementApplied,
                    WarnedTwoMinutes = o.WarnedTwoMinutes,
                    WarnedMinute = o.WarnedMinute,
                    WarnedTwentySeconds = o.WarnedTwentySeconds,
                    CollectedEvidence = o.CollectedEvidence.ToList(),
                    SelectedEvidence = o.SelectedEvidence.ToList(),
                    Files = o.Files.Values.Select(f => new FileSaveData
                    {
                        Id = f.Data.Id,
                        Location = f.Location,
                        PropertiesViewed = f.PropertiesViewed,
                        AnalysisStarted = f.AnalysisStarted,
                        AnalysisCompleted = f.AnalysisCompleted,
                        AnalysisElapsed = f.AnalysisElapsed,
                        AnalysisDuration = f.AnalysisDuration
                    }).ToList(),
                    Links = o.Links.Values.Select(l => new LinkSaveData
                    {
                        Id = l.Data.Id,
                        Analyzed = l.Analyzed,
                        PageViewed = l.PageViewed,
                        TrustedPageViewed = l.TrustedPageViewed
                    }).ToList(),
                    Sessions = o.Sessions.Values.Select(s => new SessionSaveData
                    {
                        Id = s.Data.Id,
                        Active = s.IsActive,
                        OwnerAsked = s.OwnerAsked
                    }).ToList(),
                    Messages = SaveMessages(o.Messages),
                    SessionsReviewed = o.SessionsReviewed,
                    PasswordChanged = o.PasswordChanged,
                    SecondFactorEnabled = o.SecondFactorEnabled,
                    SelectedConclusion = o.SelectedConclusion,
                    SelectedFileId = o.SelectedFileId,
                    SelectedLinkId = o.SelectedLinkId,
                    SelectedSessionId = o.SelectedSessionId
                }).ToList(),
                Incident = new IncidentSaveData
                {
                    Stage = Incident.Stage,
                    Outcome = Incident.Outcome,
                    OfficialHelpChecked = Incident.OfficialHelpChecked,
                    Reported = Incident.Reported,
                    Blocked = Incident.Blocked,
                    OwnSessionsReviewed = Incident.OwnSessionsReviewed,
                    ForeignSessionActive = Incident.ForeignSessionActive,
                    PasswordReplaced = Incident.PasswordReplaced,
                    SecondFactorEnabled = Incident.SecondFactorEnabled,
                    SecondFactorReviewed = Incident.SecondFactorReviewed,
                    Messages = SaveMessages(Incident.Messages)
                }
            };
        }

        /// <summary>
        /// Copies sender and text only, in chat order, for both order chats and the incident chat.
        /// </summary>
        private static List<MessageSaveData> SaveMessages(IEnumerable<ChatMessage> messages) =>
            messages.Select(m => new MessageSaveData { Sender = m.Sender, Text = m.Text }).ToList();

        /// <summary>
        /// Writes the saved values over a freshly built OrderRuntime. Evidence is collected before
        /// it is selected, and entries whose ids the order's data no longer has are skipped.
        /// </summary>
        private static void Restore(OrderRuntime order, OrderSaveData saved)
        {
            order.Status = saved.Status;
            order.IsRevealed = saved.IsRevealed;
            order.IsUnread = saved.IsUnread;
            order.AcceptedAt = saved.AcceptedAt;
            order.DeadlineAt = saved.DeadlineAt;
            order.SettlementApplied = saved.SettlementApplied;
            order.WarnedTwoMinutes = saved.WarnedTwoMinutes;
            order.WarnedMinute = saved.WarnedMinute;
            order.WarnedTwentySeconds = saved.WarnedTwentySeconds;
            order.SessionsReviewed = saved.SessionsReviewed;
            order.PasswordChanged = saved.PasswordChanged;
            order.SecondFactorEnabled = saved.SecondFactorEnabled;
            order.SelectedConclusion = saved.SelectedConclusion;
            order.SelectedFileId = saved.SelectedFileId;
            order.SelectedLinkId = saved.SelectedLinkId;
            order.SelectedSessionId = saved.SelectedSessionId;
            // Collected evidence is restored before selected evidence.
            saved.CollectedEvidence.ForEach(order.CollectEvidence);
            saved.SelectedEvidence.ForEach(id => order.SelectEvidence(id, true));
            foreach (var file in saved.Files)
            {
                // Saved file ids that are missing from the order's data are skipped.
                if (!order.Files.TryGetValue(file.Id, out var runtime)) continue;
                runtime.Location = file.Location;
                runtime.PropertiesViewed = file.PropertiesViewed;
                runtime.AnalysisStarted = file.AnalysisStarted;
                runtime.AnalysisCompleted = file.AnalysisCompleted;
                runtime.AnalysisElapsed = file.AnalysisElapsed;
                // An unfinished scan resumes from its saved progress, with its saved duration, on
                // the next Tick.
                runtime.AnalysisDuration = file.AnalysisDuration;
            }
            foreach (var link in saved.Links)
            {
                if (!order.Links.TryGetValue(link.Id, out var runtime)) continue;
                runtime.Analyzed = link.Analyzed;
                runtime.PageViewed = link.PageViewed;
                runtime.TrustedPageViewed = link.TrustedPageViewed;
            }
            foreach (var session in saved.Sessions)
            {
                if (!order.Sessions.TryGetValue(session.Id, out var runtime)) continue;
                runtime.IsActive = session.Active;
                runtime.OwnerAsked = session.OwnerAsked;
            }
            // The saved chat already holds the client's first message, so appending it here
            // rebuilds the chat without a duplicate.
            foreach (var message in saved.Messages)
                order.AddMessage(message.Sender, message.Text);
        }
    }
}
