/*
 * Mutable per-play state around static data records. OrderRuntime builds one FileRuntime,
 * LinkRuntime and SessionRuntime per item of its OrderData, keyed by Id, and tracks status,
 * timing, warning flags, evidence and chat. Setters and mutators are internal, so only this
 * assembly changes state while other code reads through read-only views. SecurityIncidentRuntime
 * holds the incident flags and messages, and GameNotice is an immutable notice record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using FixOS.Data;

namespace FixOS.Runtime
{
    public class FileRuntime
    {
        public FileData Data { get; }
        public FileLocation Location { get; internal set; }
        public bool PropertiesViewed { get; internal set; }
        public bool AnalysisStarted { get; internal set; }
        public bool AnalysisCompleted { get; internal set; }
        public double AnalysisElapsed { get; internal set; }
        public double AnalysisDuration { get; internal set; }

        /// <summary>
        /// Progress is elapsed divided by duration, or 0 while the duration is not positive. For
        /// example, 3 of 12 seconds gives 0.25. The result is not clamped, so elapsed time beyond
        /// the duration gives more than 1.
        /// </summary>
        public float AnalysisProgress =>
            AnalysisDuration > 0 ? (float)(AnalysisElapsed / AnalysisDuration) : 0f;

        public FileRuntime(FileData data)
        {
            Data = data;
        }
    }

    public class LinkRuntime
    {
        public LinkData Data { get; }
        public bool Analyzed { get; internal set; }
        public bool PageViewed { get; internal set; }
        public bool TrustedPageViewed { get; internal set; }

        public LinkRuntime(LinkData data)
        {
            Data = data;
        }
    }

    public class SessionRuntime
    {
        public SessionData Data { get; }
        /// <summary>
        /// Each session starts active.
        /// </summary>
        public bool IsActive { get; internal set; } = true;
        public bool OwnerAsked { get; internal set; }

        public SessionRuntime(SessionData data)
        {
            Data = data;
        }
    }

    public class ChatMessage
    {
        public string Sender { get; }
        public string Text { get; }

        public ChatMessage(string sender, string text)
        {
            Sender = sender;
            Text = text;
        }
    }

    public class OrderRuntime
    {
        public OrderData Data { get; }
        public string Id => Data.Id;
        public bool IsRevealed { get; internal set; }
        public bool IsUnread { get; internal set; }
        public OrderStatus Status { get; internal set; }
        public double AcceptedAt { get; internal set; }
        public double DeadlineAt { get; internal set; }
        public bool SettlementApplied { get; internal set; }
        public bool WarnedTwoMinutes { get; internal set; }
        public bool WarnedMinute { get; internal set; }
        public bool WarnedTwentySeconds { get; internal set; }
        public bool SessionsReviewed { get; internal set; }
        public bool PasswordChanged { get; internal set; }
        public bool SecondFactorEnabled { get; internal set; }
        public ReportConclusion SelectedConclusion { get; internal set; }

        /// <summary>
        /// IsActive covers InProgress and ReadyToReport, and IsTerminal covers Completed and
        /// Expired; any other status is neither.
        /// </summary>
        public bool IsActive =>
            Status is OrderStatus.InProgress or OrderStatus.ReadyToReport;

        public bool IsTerminal =>
            Status is OrderStatus.Completed or OrderStatus.Expired;

        /// <summary>
        /// Read-only views over the private collections below, so callers see later changes.
        /// </summary>
        public IReadOnlyDictionary<string, FileRuntime> Files => _files;
        public IReadOnlyDictionary<string, LinkRuntime> Links => _links;
        public IReadOnlyDictionary<string, SessionRuntime> Sessions => _sessions;
        public IReadOnlyCollection<string> CollectedEvidence => _collectedEvidence;
        public IReadOnlyCollection<string> SelectedEvidence => _selectedEvidence;
        public IReadOnlyList<ChatMessage> Messages => _messages;

        /// <summary>
        /// An empty string means nothing is selected; the constructor selects the first item when
        /// there is one.
        /// </summary>
        public string SelectedFileId { get; internal set; } = string.Empty;
        public string SelectedLinkId { get; internal set; } = string.Empty;
        public string SelectedSessionId { get; internal set; } = string.Empty;

        private readonly Dictionary<string, FileRuntime> _files = new();
        private readonly Dictionary<string, LinkRuntime> _links = new();
        private readonly Dictionary<string, SessionRuntime> _sessions = new();
        private readonly HashSet<string> _collectedEvidence = new();
        private readonly HashSet<string> _selectedEvidence = new();
        private readonly List<ChatMessage> _messages = new();

        public OrderRuntime(OrderData data)
        {
            Data = data;
            // Tutorial orders are revealed from the start; all other kinds start hidden.
            IsRevealed = data.Kind == OrderKind.Tutorial;

            // Dictionary.Add throws on a duplicate Id, so ids must be unique within each list of
            // an order.
            foreach (var file in data.Files)
                _files.Add(file.Id, new FileRuntime(file));

            foreach (var link in data.Links)
                _links.Add(link.Id, new LinkRuntime(link));

            foreach (var session in data.Sessions)
                _sessions.Add(session.Id, new SessionRuntime(session));

            if (data.Files.Count > 0) SelectedFileId = data.Files[0].Id;
            if (data.Links.Count > 0) SelectedLinkId = data.Links[0].Id;
            if (data.Sessions.Count > 0) SelectedSessionId = data.Sessions[0].Id;
        }

        /// <summary>
        /// Collecting the same id twice has no further effect because the set ignores duplicates.
        /// </summary>
        internal void CollectEvidence(string id) => _collectedEvidence.Add(id);

        /// <summary>
        /// True adds the id and false removes it; removing an id that is absent does nothing.
        /// Selection is not checked against collected evidence.
        /// </summary>
        internal void SelectEvidence(string id, bool selected)
        {
            if (selected) _selectedEvidence.Add(id);
            else _selectedEvidence.Remove(id);
        }

        public bool HasEvidence(string id) => _collectedEvidence.Contains(id);

        public bool IsEvidenceSelected(string id) => _selectedEvidence.Contains(id);

        internal void AddMessage(string sender, string text)
        {
            _messages.Add(new ChatMessage(sender, text));
        }
    }

    public class SecurityIncidentRuntime
    {
        public IncidentStage Stage { get; internal set; }
        public IncidentOutcome Outcome { get; internal set; }
        public bool OfficialHelpChecked { get; internal set; }
        public bool Reported { get; internal set; }
        public bool Blocked { get; internal set; }
        public bool OwnSessionsReviewed { get; internal set; }
        public bool ForeignSessionActive { get; internal set; }
        public bool PasswordReplaced { get; internal set; }
        /// <summary>
        /// The second factor starts enabled.
        /// </summary>
        public bool SecondFactorEnabled { get; internal set; } = true;
        public bool SecondFactorReviewed { get; internal set; }

        /// <summary>
        /// The incident counts as active only in the Verification or Compromised stage.
        /// </summary>
        public bool IsActive =>
            Stage is IncidentStage.Verification or IncidentStage.Compromised;

        public IReadOnlyList<ChatMessage> Messages => _messages;
        private readonly List<ChatMessage> _messages = new();

        internal void AddMessage(string sender, string text)
        {
            _messages.Add(new ChatMessage(sender, text));
        }
    }

    public class GameNotice
    {
        public string Title { get; }
        public string Text { get; }
        public NoticeType Type { get; }
        public string OrderId { get; }

        /// <summary>
        /// orderId defaults to an empty string when none is given.
        /// </summary>
        public GameNotice(string title, string text, NoticeType type, string orderId = "")
        {
            Title = title;
            Text = text;
            Type = type;
            OrderId = orderId;
        }
    }
}
