/*
 * A report window for the current order lets the player submit only after choosing a conclusion,
 * meeting every objective and marking every required piece of evidence. Refresh recounts met
 * objectives and selected required evidence each time. It lists unmet objectives and sets the
 * submit button and the hint text. The panel is tied to the order it was opened for and closes
 * when the order changes or ends. An error from a failed submit stays on screen until the counts
 * change, a conclusion is chosen or the panel is reopened.
 */
using FixOS.Data;
using FixOS.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FixOS.Applications
{
    /// <summary>
    /// Окно отчёта не принимает «готово». Оно связывает заключение с проверенными фактами.
    /// </summary>
    public class ReportController : OrderApplicationView
    {
        [SerializeField] private GameObject _reportPanel;
        [SerializeField] private ConclusionOptionView[] _conclusionOptions;
        [SerializeField] private TMP_Text _actionsText;
        [SerializeField] private TMP_Text _validationText;
        [SerializeField] private TMP_Text _evidenceProgressText;
        [SerializeField] private Button _submitButton;

        /// <summary>
        /// Id of the order the panel was opened for. Refresh closes the panel once the current
        /// order no longer matches it.
        /// </summary>
        private string _reportOrderId = "";
        private string _validationMessage = "";
        /// <summary>
        /// Counts from the previous Refresh. A change in either clears the stale submit error.
        /// </summary>
        private int _lastCompleted;
        private int _lastSelectedEvidence;

        /// <summary>
        /// activeInHierarchy is false when a parent is inactive, even if the panel itself is set
        /// active.
        /// </summary>
        public bool IsOpen => _reportPanel != null && _reportPanel.activeInHierarchy;

        /// <summary>
        /// Each conclusion option calls SelectConclusion when picked. Null entries in the array are
        /// skipped.
        /// </summary>
        private void Awake()
        {
            if (_conclusionOptions == null)
                return;

            foreach (ConclusionOptionView option in _conclusionOptions)
            {
                if (option != null)
                    option.Bind(SelectConclusion);
            }
        }

        protected override void Refresh()
        {
            RefreshContext();
            if (Order == null)
            {
                Close();
                return;
            }
            // The panel closes if another order became current or this one is no longer active, so
            // a report is never filled in for the wrong order.
            if (_reportPanel != null && _reportPanel.activeSelf && (_reportOrderId != Order.Id || !Order.IsActive))
            {
                Close();
                return;
            }

            if (_conclusionOptions != null)
            {
                foreach (ConclusionOptionView option in _conclusionOptions)
                {
                    if (option != null)
                        option.SetState(option.Conclusion == Order.SelectedConclusion, CanWork);
                }
            }

            int completedCount = 0;
            int selectedEvidenceCount = 0;
            string missingObjectives = "";
            // An objective counts only while its condition holds in World. Each unmet one is added
            // as a bullet line to the hint.
            foreach (ObjectiveData objective in Order.Data.Objectives)
            {
                if (World.IsConditionMet(Order, objective.Condition))
                {
                    completedCount++;
                }
                else
                {
                    missingObjectives += "\n• " + objective.Text;
                }
            }

            foreach (string requiredId in Order.Data.RequiredEvidenceIds)
            {
                // Required evidence counts only if it has been found and is also marked as
                // selected.
                if (Order.HasEvidence(requiredId) && Order.IsEvidenceSelected(requiredId))
                    selectedEvidenceCount++;
            }

            // For example, if a submit fails at 2 of 3 objectives and the third is then met, the
            // count becomes 3 and the old error is cleared.
            if (completedCount != _lastCompleted || selectedEvidenceCount != _lastSelectedEvidence)
                _validationMessage = "";
            _lastCompleted = completedCount;
            _lastSelectedEvidence = selectedEvidenceCount;

            if (_actionsText != null)
            {
                _actionsText.text =
                    "Действия: " + completedCount + " / " + Order.Data.Objectives.Count +
                    (missingObjectives.Length == 0 ? "\nВсе проверки выполнены." : "\nОсталось:" + missingObjectives);
            }

            if (_evidenceProgressText != null)
                _evidenceProgressText.text = "Обязательные: " + selectedEvidenceCount + " / " + Order.Data.RequiredEvidenceIds.Count;

            bool selected = Order.SelectedConclusion != ReportConclusion.None;
            // For example, with 3 objectives and 2 required evidence ids, submit needs a
            // conclusion other than None, 3 met objectives and 2 selected items. An order with no
            // objectives and no required evidence needs only the conclusion.
            bool complete = selected && completedCount == Order.Data.Objectives.Count && selectedEvidenceCount == Order.Data.RequiredEvidenceIds.Count;
            if (_submitButton != null)
                _submitButton.interactable = CanWork && complete;

            if (_validationText != null)
            {
                _validationText.color = string.IsNullOrEmpty(_validationMessage)
                    ? new Color(0.25f, 0.33f, 0.43f)
                    : new Color(0.71f, 0.25f, 0.25f);
                // Priority: submit error, then missing conclusion, then the ready text, then the
                // reminder to finish checks.
                _validationText.text = !string.IsNullOrEmpty(_validationMessage) ? _validationMessage :
                    !selected ? "Выбери одно заключение слева. Оно должно соответствовать доказательствам." :
                    complete ? "Заключение и доказательства выбраны. Можно отправлять отчёт." :
                    "Заключение выбрано. Заверши проверки и отметь доказательства справа.";
            }
        }

        public void Open()
        {
            if (Order == null)
            {
                Feedback(false, "Сначала выберите принятый заказ");
                return;
            }
            // The id is stored before Refresh, so the mismatch check in Refresh does not close the
            // panel that was just opened.
            _reportOrderId = Order.Id;
            if (_reportPanel != null)
                _reportPanel.SetActive(true);
            _validationMessage = "";
            Refresh();
        }

        public void Close()
        {
            if (_reportPanel != null)
                _reportPanel.SetActive(false);
        }

        public void SelectConclusion(ReportConclusion conclusion)
        {
            if (!CanWork)
                return;
            _validationMessage = "";
            bool ok = World.TrySelectConclusion(Order.Id, conclusion, out string message);
            Feedback(ok, message);
            Refresh();
        }

        public void Submit()
        {
            if (Order == null)
                return;
            bool ok = World.TrySubmitReport(Order.Id, out string message);
            // A failed submit keeps World's message as the error. A successful one clears it, then
            // closes the panel after the final Refresh.
            _validationMessage = ok ? "" : message;
            Refresh();
            if (ok)
                Close();
        }
    }
}
