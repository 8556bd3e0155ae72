/*
 * Serializable description of one order: client texts, kind, day, reward, time limit, the files,
 * links and sessions to inspect, and the evidence and objectives defined by conditions. Fine is
 * derived as a quarter of the reward, rounded up. Validate returns false with a message for the
 * first problem it finds, checking in this order: identity, ranges, lists, unique ids, required
 * evidence, and finally whether each evidence and objective condition points at an object that
 * exists in this order. ValidCondition maps each condition type to the list its target must be
 * found in.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace FixOS.Data
{
    [Serializable]
    public class OrderData
    {
        /// <summary>
        /// Strings default to empty rather than null, but Validate still rejects a blank id or
        /// title.
        /// </summary>
        [SerializeField] private string _id = "";
        [SerializeField] private string _title = "";
        [SerializeField] private string _clientName = "";
        [SerializeField] private string _avatarId = "";
        [SerializeField] private string _description = "";
        [SerializeField] private string _initialMessage = "";
        [SerializeField] private string _successMessage = "";
        [SerializeField] private OrderKind _kind;
        /// <summary>
        /// Defaults to 1, the lowest day Validate accepts.
        /// </summary>
        [SerializeField] private int _day = 1;
        [SerializeField] private int _reward;
        [SerializeField] private int _experience;
        [SerializeField] private int _durationSeconds;
        [SerializeField] private ReportConclusion _correctConclusion;
        [SerializeField] private List<FileData> _files = new List<FileData>();
        [SerializeField] private List<LinkData> _links = new List<LinkData>();
        [SerializeField] private List<SessionData> _sessions = new List<SessionData>();
        [SerializeField] private List<EvidenceData> _evidence = new List<EvidenceData>();
        [SerializeField] private List<string> _requiredEvidenceIds = new List<string>();
        [SerializeField] private List<ObjectiveData> _objectives = new List<ObjectiveData>();

        public string Id => _id;
        public string Title => _title;
        public string ClientName => _clientName;
        public string AvatarId => _avatarId;
        public string Description => _description;
        public string InitialMessage => _initialMessage;
        public string SuccessMessage => _successMessage;
        public OrderKind Kind => _kind;
        public int Day => _day;
        public int Reward => _reward;
        public int Experience => _experience;
        public int DurationSeconds => _durationSeconds;
        /// <summary>
        /// A quarter of the reward, rounded up: reward 150 gives 37.5 and a fine of 38, and reward
        /// 0 gives 0.
        /// </summary>
        public int Fine => (int)Math.Ceiling(_reward * 0.25d);
        public ReportConclusion CorrectConclusion => _correctConclusion;
        public IReadOnlyList<FileData> Files => _files;
        public IReadOnlyList<LinkData> Links => _links;
        public IReadOnlyList<SessionData> Sessions => _sessions;
        public IReadOnlyList<EvidenceData> Evidence => _evidence;
        public IReadOnlyList<string> RequiredEvidenceIds => _requiredEvidenceIds;
        public IReadOnlyList<ObjectiveData> Objectives => _objectives;

        /// <summary>
        /// Used by OrderDefinition's field initializer, leaving every field at its default.
        /// </summary>
        public OrderData()
        {
        }

        public OrderData(
            string id,
            string title,
            string clientName,
            string avatarId,
            string description,
            string initialMessage,
            string successMessage,
            OrderKind kind,
            int reward,
            int experience,
            int durationSeconds,
            ReportConclusion correctConclusion,
            List<FileData> files,
            List<LinkData> links,
            List<SessionData> sessions,
            List<EvidenceData> evidence,
            List<string> requiredEvidenceIds,
            List<ObjectiveData> objectives,
            int day = 1)
        {
            _id = id;
            _title = title;
            _clientName = clientName;
            _avatarId = avatarId;
            _description = description;
            _initialMessage = initialMessage;
            _successMessage = successMessage;
            _kind = kind;
            _day = day;
            _reward = reward;
            _experience = experience;
            _durationSeconds = durationSeconds;
            _correctConclusion = correctConclusion;
            // Null lists become empty ones, so an order built here never holds null lists. The
            // other lists are kept by reference as passed.
            _files = files ?? new List<FileData>();
            _links = links ?? new List<LinkData>();
            _sessions = sessions ?? new List<SessionData>();
            _evidence = evidence ?? new List<EvidenceData>();
            _requiredEvidenceIds = requiredEvidenceIds ?? new List<string>();
            _objectives = objectives ?? new List<ObjectiveData>();
        }

        public bool Validate(out string message)
        {
            if (string.IsNullOrWhiteSpace(_id) || string.IsNullOrWhiteSpace(_title))
            {
                message = "У заказа отсутствует идентификатор или название";
                return false;
            }

            // Only days 1 to 3 are accepted. Tutorial orders may have zero or negative duration;
            // every other kind needs a positive one.
            if (_day < 1 || _day > 3 || _reward < 0 || _experience < 0 ||
                !Enum.IsDefined(typeof(OrderKind), _kind) ||
                !Enum.IsDefined(typeof(ReportConclusion), _correctConclusion) ||
                (_kind != OrderKind.Tutorial && _durationSeconds <= 0))
            {
                message = "Некорректная награда или срок заказа " + _id;
                return false;
            }

            // At least one objective is required, while the other lists may be empty as long as
            // they are not null.
            if (_files == null || _links == null || _sessions == null || _evidence == null ||
                _requiredEvidenceIds == null || _objectives == null || _objectives.Count == 0)
            {
                message = "Не заполнены материалы или условия заказа " + _id;
                return false;
            }

            // Files, links and sessions share one id set, so an id may not repeat across kinds
            // either. For example, a file and a link both named "a" fail in the link loop.
            var objects = new HashSet<string>();
            foreach (var item in _files)
            {
                if (item == null || string.IsNullOrWhiteSpace(item.Id) || !objects.Add(item.Id))
                {
                    message = "Повторяющийся или пустой идентификатор материала " + _id;
                    return false;
                }
            }

            foreach (var item in _links)
            {
                if (item == null || string.IsNullOrWhiteSpace(item.Id) || !objects.Add(item.Id))
                {
                    message = "Повторяющийся или пустой идентификатор ссылки " + _id;
                    return false;
                }
            }

            foreach (var item in _sessions)
            {
                if (item == null || string.IsNullOrWhiteSpace(item.Id) || !objects.Add(item.Id))
                {
                    message = "Повторяющийся или пустой идентификатор сеанса " + _id;
                    return false;
                }
            }

            // Evidence ids use a separate set, so an evidence id may equal a file id. Null
            // conditions are rejected here before any condition is resolved.
            var evidenceIds = new HashSet<string>();
            foreach (var evidence in _evidence)
            {
                if (evidence == null || string.IsNullOrWhiteSpace(evidence.Id) ||
                    !evidenceIds.Add(evidence.Id) || evidence.Condition == null)
                {
                    message = "Некорректное доказательство " + _id;
                    return false;
                }
            }

            // Required ids must name evidence in this order. A blank or null id is never in the
            // set and fails. Duplicates in this list pass.
            foreach (var id in _requiredEvidenceIds)
            {
                if (!evidenceIds.Contains(id))
                {
                    message = "Отсутствует обязательное доказательство " + id;
                    return false;
                }
            }

            foreach (var objective in _objectives)
            {
                // Rejecting null objectives here keeps objective.Text in the later message from
                // dereferencing null.
                if (objective == null || objective.Condition == null)
                {
                    message = "Некорректная цель заказа " + _id;
                    return false;
                }
            }

            // Targets are resolved only after all structural checks have passed, so ValidCondition
            // can read items in the lists without null checks.
            foreach (var evidence in _evidence)
            {
                if (!ValidCondition(evidence.Condition, evidenceIds))
                {
                    message = "Доказательство ссылается на неизвестный объект: " + evidence.Id;
                    return false;
                }
            }

            foreach (var objective in _objectives)
            {
                if (!ValidCondition(objective.Condition, evidenceIds))
                {
                    message = "Цель ссылается на неизвестный объект: " + objective.Text;
                    return false;
                }
            }

            message = "";
            return true;
        }

        /// <summary>
        /// True only when the type is defined and its target exists in the list that type refers
        /// to. A null target is treated as empty and never matches, because blank ids were rejected
        /// earlier.
        /// </summary>
        private bool ValidCondition(ConditionData condition, HashSet<string> evidenceIds)
        {
            if (condition == null || !Enum.IsDefined(typeof(ConditionType), condition.Type))
            {
                return false;
            }

            var target = condition.TargetId ?? "";
            switch (condition.Type)
            {
                case ConditionType.FilePropertiesViewed:
                case ConditionType.FileScanned:
                case ConditionType.FileQuarantined:
                case ConditionType.FileAvailable:
                    foreach (var item in _files)
                    {
                        if (item.Id == target)
                        {
                            return true;
                        }
                    }
                    return false;
                case ConditionType.LinkAnalyzed:
                case ConditionType.LinkPageViewed:
                case ConditionType.TrustedPageViewed:
                    foreach (var item in _links)
                    {
                        if (item.Id == target)
                        {
                            return true;
                        }
                    }
                    return false;
                case ConditionType.ForeignSessionConfirmed:
                case ConditionType.SessionRevoked:
                    foreach (var item in _sessions)
                    {
                        if (item.Id == target)
                        {
                            return true;
                        }
                    }
                    return false;
                case ConditionType.EvidenceCollected:
                    return evidenceIds.Contains(target);
                // These types take no target but require the order to have at least one session.
                case ConditionType.SessionsReviewed:
                case ConditionType.PasswordChanged:
                case ConditionType.SecondFactorEnabled:
                    return _sessions.Count > 0;
                // Defined types not listed above are rejected.
                default:
                    return false;
            }
        }
    }
}
