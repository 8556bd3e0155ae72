/*
 * Holds the game's content records for files, links, account sessions, win conditions, evidence
 * and objectives, plus text helpers that turn times and enum values into Russian UI strings. Each
 * record keeps its data in private fields marked for Unity serialization, so data from the Unity
 * serializer or the full constructor is exposed only through read-only properties. EvidenceData
 * and ObjectiveData each wrap a ConditionData that pairs a condition type with a target id.
 * GameText is stateless: its methods map a number or enum value to display text.
 */
namespace FixOS.Data
{
    using System;
    using UnityEngine;

    /// <summary>
    /// A file the player can inspect; IsDangerous and DisguisedAsDocument are stored separately, so
    /// a file can carry either flag without the other. The parameterless constructor leaves strings
    /// empty and both flags false.
    /// </summary>
    [Serializable]
    public class FileData
    {
        [SerializeField]
        private string _id = "";
        [SerializeField]
        private string _name = "";
        [SerializeField]
        private FileKind _kind;
        [SerializeField]
        private string _description = "";
        [SerializeField]
        private string _analysis = "";
        [SerializeField]
        private bool _isDangerous;
        [SerializeField]
        private bool _disguisedAsDocument;
        [SerializeField]
        private string _previewId = "";

        public string Id => _id;
        public string Name => _name;
        public FileKind Kind => _kind;
        public string Description => _description;
        public string Analysis => _analysis;
        public string PreviewId => _previewId;
        public bool IsDangerous => _isDangerous;
        public bool DisguisedAsDocument => _disguisedAsDocument;

        public FileData() { }
        /// <summary>
        /// The optional parameters default to not dangerous, not disguised and an empty preview id;
        /// arguments are stored as given, with no null or empty checks.
        /// </summary>
        public FileData(string id, string name, FileKind kind, string description, string analysis, bool isDangerous = false, bool disguised = false, string previewId = "")
        {
            _id = id; _name = name; _kind = kind; _description = description; _analysis = analysis;
            _isDangerous = isDangerous; _disguisedAsDocument = disguised; _previewId = previewId;
        }
    }

    /// <summary>
    /// A link record holding two address and page-text pairs (the visited one and the trusted one),
    /// a redirect address and a service name; nothing in this class links or compares them.
    /// </summary>
    [Serializable]
    public class LinkData
    {
        [SerializeField]
        private string _id = "";
        [SerializeField]
        private string _url = "";
        [SerializeField]
        private string _redirectUrl = "";
        [SerializeField]
        private string _pageText = "";
        [SerializeField]
        private string _trustedUrl = "";
        [SerializeField]
        private string _trustedPageText = "";
        [SerializeField]
        private string _serviceName = "";

        public string Id => _id;
        public string Url => _url;
        public string RedirectUrl => _redirectUrl;
        public string PageText => _pageText;
        public string TrustedUrl => _trustedUrl;
        public string TrustedPageText => _trustedPageText;
        public string ServiceName => _serviceName;

        public LinkData() { }
        public LinkData(string id, string url, string redirectUrl, string pageText, string trustedUrl, string trustedPageText, string serviceName)
        {
            _id = id; _url = url; _redirectUrl = redirectUrl; _pageText = pageText;
            _trustedUrl = trustedUrl; _trustedPageText = trustedPageText; _serviceName = serviceName;
        }
    }

    /// <summary>
    /// LastActivity is kept as plain text and never parsed, so any format given to the constructor
    /// is shown unchanged.
    /// </summary>
    [Serializable]
    public class SessionData
    {
        [SerializeField]
        private string _id = "";
        [SerializeField]
        private string _device = "";
        [SerializeField]
        private string _lastActivity = "";
        [SerializeField]
        private string _ownerReply = "";
        [SerializeField]
        private bool _belongsToOwner;

        public string Id => _id;
        public string Device => _device;
        public string LastActivity => _lastActivity;
        public string OwnerReply => _ownerReply;
        public bool BelongsToOwner => _belongsToOwner;

        public SessionData() { }
        public SessionData(string id, string device, string lastActivity, string ownerReply, bool belongsToOwner)
        { _id = id; _device = device; _lastActivity = lastActivity; _ownerReply = ownerReply; _belongsToOwner = belongsToOwner; }
    }

    /// <summary>
    /// A condition is a type plus an optional target id; targetId defaults to an empty string for
    /// types that need no target.
    /// </summary>
    [Serializable]
    public class ConditionData
    {
        [SerializeField]
        private ConditionType _type;
        [SerializeField]
        private string _targetId = "";

        public ConditionType Type => _type;
        public string TargetId => _targetId;

        public ConditionData() { }
        public ConditionData(ConditionType type, string targetId = "") { _type = type; _targetId = targetId; }
    }

    [Serializable]
    public class EvidenceData
    {
        [SerializeField]
        private string _id = "";
        [SerializeField]
        private string _text = "";
        [SerializeField]
        private string _sourceId = "";
        /// <summary>
        /// Starting with a new ConditionData means a record built with the parameterless
        /// constructor has a non-null Condition.
        /// </summary>
        [SerializeField]
        private ConditionData _condition = new ConditionData();

        public string Id => _id;
        public string Text => _text;
        public string SourceId => _sourceId;
        public ConditionData Condition => _condition;

        public EvidenceData() { }
        /// <summary>
        /// The condition is built here from type and targetId, so callers never pass a
        /// ConditionData object.
        /// </summary>
        public EvidenceData(string id, string text, string sourceId, ConditionType type, string targetId)
        { _id = id; _text = text; _sourceId = sourceId; _condition = new ConditionData(type, targetId); }
    }

    [Serializable]
    public class ObjectiveData
    {
        [SerializeField]
        private string _text = "";
        /// <summary>
        /// Same default as in EvidenceData, so Condition is not null after parameterless
        /// construction.
        /// </summary>
        [SerializeField]
        private ConditionData _condition = new ConditionData();
        [SerializeField]
        private ApplicationType _application;
        [SerializeField]
        private string _helpArticleId = "";

        public string Text => _text;
        public ConditionData Condition => _condition;
        public ApplicationType Application => _application;
        public string HelpArticleId => _helpArticleId;

        public ObjectiveData() { }
        /// <summary>
        /// The help article id is optional and defaults to empty.
        /// </summary>
        public ObjectiveData(string text, ConditionType type, string targetId, ApplicationType application, string helpArticleId = "")
        { _text = text; _condition = new ConditionData(type, targetId); _application = application; _helpArticleId = helpArticleId; }
    }

    public static class GameText
    {
        /// <summary>
        /// Converts seconds of elapsed play time into an in-game wall clock that starts at
        /// 19:00:00.
        /// </summary>
        public static string Clock(double elapsed)
        {
            // Floors to whole seconds, shifts by 19 hours and wraps at 24 hours. Example: elapsed
            // 3725.9 gives 3725 + 68400 = 72125 seconds, shown as 20:02:05; elapsed 18000 wraps to
            // 0, shown as 00:00:00.
            long total = ((long)Math.Floor(elapsed) + 19 * 3600) % (24 * 3600);
            return (total / 3600).ToString("00") + ":" + (total / 60 % 60).ToString("00") + ":" + (total % 60).ToString("00");
        }

        /// <summary>
        /// Formats the time left on a deadline as minutes and seconds; positive infinity marks a
        /// deadline-free case and gets a fixed label instead.
        /// </summary>
        public static string Remaining(double remaining)
        {
            if (double.IsPositiveInfinity(remaining)) return "Без срока";
            // Rounding up means 0.2 s left still shows 00:01, and clamping at 0 turns any overdue
            // negative value into 00:00.
            int seconds = (int)Math.Ceiling(Math.Max(0, remaining));
            // Minutes are not capped at 59: 3700 seconds shows as 61:40.
            return (seconds / 60).ToString("00") + ":" + (seconds % 60).ToString("00");
        }

        public static string Status(OrderStatus status)
        {
            switch (status)
            {
                case OrderStatus.Available: return "Доступен";
                case OrderStatus.InProgress: return "В работе";
                case OrderStatus.ReadyToReport: return "Готов к отчёту";
                case OrderStatus.Completed: return "Завершён";
                case OrderStatus.Expired: return "Просрочен";
                // Any status value without a case here gets an empty label.
                default: return "";
            }
        }

        /// <summary>
        /// Maps a report conclusion to the sentence shown in the report.
        /// </summary>
        public static string Conclusion(ReportConclusion conclusion)
        {
            switch (conclusion)
            {
                case ReportConclusion.NoKnownThreats: return "Известных угроз не обнаружено";
                case ReportConclusion.DangerousFile: return "Опасное поведение подтверждено. Файл изолирован, материалы сохранены";
                case ReportConclusion.FraudulentLink: return "Подделка: данные не передавать; использовать настоящий кабинет службы";
                case ReportConclusion.UnauthorizedAccess: return "Посторонний доступ подтверждён. Чужой сеанс отозван, защита обновлена";
                case ReportConclusion.MaliciousViewer: return "Просмотрщик опасен и не требуется. Программа изолирована, изображения сохранены";
                // Any value without a case here gets the fallback sentence rather than an empty
                // string.
                default: return "Данных недостаточно";
            }
        }

        /// <summary>
        /// Returns the prompt for each tutorial step.
        /// </summary>
        public static string Tutorial(TutorialStep step)
        {
            switch (step)
            {
                case TutorialStep.OpenBrowser: return "Открой браузер и создай профиль на HelpHub.";
                case TutorialStep.Register: return "Укажи ник, создай пароль и включи защиту входа.";
                case TutorialStep.AcceptOrder: return "Прими учебный заказ Миши. Полезные документы нужно сохранить.";
                case TutorialStep.OpenTasks: return "Открой задачи: там всё, что нужно сделать по заказу.";
                case TutorialStep.OpenFiles: return "Открой материалы Миши в FixFiles.";
                case TutorialStep.InspectFile: return "Посмотри свойства проект.pdf.exe. Сравни ожидаемый и настоящий тип.";
                case TutorialStep.ReadNotes: return "Прочитай раздел «Файлы» в шпаргалке.";
                case TutorialStep.AnalyzeFile: return "Запусти проверку проект.pdf.exe в FixScan.";
                case TutorialStep.CollectEvidence: return "Добавь факты о маскировке и опасном поведении в материалы отчёта.";
                case TutorialStep.QuarantineFile: return "Помести опасный файл в карантин. Текст и обложку сохрани.";
                case TutorialStep.SendReport: return "В чате открой отчёт, выбери заключение и доказательства, затем отправь.";
                case TutorialStep.BuySSD: return "Купи SSD за 100 кредитов в FixStore: анализ станет быстрее.";
                case TutorialStep.ExplainDeadlines: return "У заказов есть срок. Можно взять до трёх дел. Просрочка — штраф и потеря рейтинга.";
                // Steps without a case here get an empty prompt.
                default: return "";
            }
        }
    }
}
