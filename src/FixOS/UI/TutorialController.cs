/*
 * Runs the tutorial guide. From the world's current tutorial step and the tutorial order's state
 * it picks a heading, a hint, the id of the element to point at and the app the step needs. The
 * element is found through TutorialTarget.Find, with that app's desktop icon as the fallback, and
 * a pulsing frame is fitted over it, clipped by masks above it. The guide is rebuilt on Refresh
 * and every 0.1 s from LateUpdate, and the frame moves every frame. Between reading notes and file
 * analysis, an extra confirm screen appears that ContinueTutorial closes.
 */
using FixOS.Applications;
using FixOS.Data;
using FixOS.Desktop;
using FixOS.Runtime;
using TMPro;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FixOS.UI
{
    public class TutorialController : SessionView
    {
        [SerializeField] private GameObject _hintPanel;
        [SerializeField] private TMP_Text _headingText;
        [SerializeField] private TMP_Text _hintText;
        [SerializeField] private Button _continueButton;
        [SerializeField] private Button _openButton;
        [SerializeField] private DesktopController _desktop;
        [SerializeField] private NotesApplication _notes;
        [SerializeField] private HelpHubController _helpHub;
        [SerializeField] private RectTransform _focusFrame;
        [SerializeField] private CanvasGroup _focusGroup;

        /// <summary>
        /// The app the current step needs; UpdateGuide resets it to Browser on every pass, and it
        /// drives the icon fallback and OpenCurrentTool.
        /// </summary>
        private ApplicationType _currentTool;
        /// <summary>
        /// Starts at Completed so the first UpdateGuide never looks like a ReadNotes-to-AnalyzeFile
        /// move; a session that first sees the tutorial already at AnalyzeFile gets no notes
        /// confirm screen.
        /// </summary>
        private TutorialStep _lastStep = TutorialStep.Completed;
        /// <summary>
        /// Set only when two consecutive UpdateGuide calls see the step go from ReadNotes to
        /// AnalyzeFile; cleared by ContinueTutorial or as soon as the step is anything other than
        /// AnalyzeFile.
        /// </summary>
        private bool _notesExplanationPending;
        /// <summary>
        /// Reused buffers for GetWorldCorners and GetComponentsInParent, so positioning every frame
        /// does not allocate.
        /// </summary>
        private readonly Vector3[] _corners = new Vector3[4];
        private readonly List<RectMask2D> _masks = new List<RectMask2D>();
        private RectTransform _focusTarget;
        private TMP_Text _continueCaption;
        private float _nextGuideUpdate;

        protected override void Refresh()
        {
            UpdateGuide();
        }

        private void LateUpdate()
        {
            // Polls on unscaled time, so the 0.1 s rebuild interval does not depend on
            // Time.timeScale.
            if (Time.unscaledTime >= _nextGuideUpdate)
            {
                _nextGuideUpdate = Time.unscaledTime + 0.1f;
                UpdateGuide();
            }

            // The guide's anchored position depends on its parent window, which
            // can move while the player drags it. Reposition every rendered
            // frame; change detection above remains throttled for text and hit
            // testing.
            if (_hintPanel != null && _hintPanel.activeSelf)
            {
                PositionFocus(_focusTarget);
            }
        }

        private void UpdateGuide()
        {
            if (World == null)
            {
                return;
            }

            var step = World.CurrentTutorialStep;
            if (_lastStep == TutorialStep.ReadNotes && step == TutorialStep.AnalyzeFile)
            {
                _notesExplanationPending = true;
            }
            if (step != TutorialStep.AnalyzeFile)
            {
                _notesExplanationPending = false;
            }
            _lastStep = step;
            // The guide is hidden until the opening letter is read, after the tutorial, while
            // paused and during an active incident; the focus frame hides with it.
            var visible = World.OpeningLetterRead
                && step != TutorialStep.Completed
                && !World.IsPaused
                && !World.Incident.IsActive;
            if (_hintPanel != null)
            {
                _hintPanel.SetActive(visible);
            }
            if (!visible)
            {
                if (_focusFrame != null)
                {
                    _focusFrame.gameObject.SetActive(false);
                }
                return;
            }

            // Reflect the current order rather than the static catalogue hint.
            var heading = "";
            // Default text for steps whose branch does not replace it, such as CollectEvidence
            // once every required item is collected.
            var hint = GameText.Tutorial(step);
            var targetId = "";
            _currentTool = ApplicationType.Browser;
            // May be null; every branch that reads it checks for null first.
            var order = World.GetOrder(DefaultOrders.TutorialId);
            switch (step)
            {
                case TutorialStep.OpenBrowser:
                    heading = "Твой рабочий стол";
                    targetId = "App_Browser";
                    hint = "Нажми значок браузера внизу. В HelpHub ты получаешь заказы и общаешься с клиентами.";
                    break;
                case TutorialStep.Register:
                    heading = "Профиль специалиста";
                    if (_helpHub != null && !_helpHub.HasNickname)
                    {
                        targetId = "NicknameInput";
                        hint = "Введи вымышленный ник. Это имя увидят клиенты в переписке.";
                    }
                    else if (_helpHub != null && !_helpHub.HasUniquePassword)
                    {
                        targetId = "GeneratePassword";
                        hint = "Нажми «Создать пароль». Для каждого сервиса нужен отдельный пароль.";
                    }
                    else if (_helpHub != null && !_helpHub.HasSecondFactor)
                    {
                        targetId = "RegistrationProtection";
                        hint = "Включи подтверждение входа. Оно защищает аккаунт, даже если пароль узнали.";
                    }
                    else
                    {
                        targetId = "Register";
                        hint = "Профиль готов. Нажми «Зарегистрироваться», чтобы открыть входящие заказы.";
                    }
                    break;
                case TutorialStep.AcceptOrder:
                    heading = "Первый клиент";
                    // Points at the accept button if it is on screen, otherwise at the order card
                    // that leads to it.
                    targetId = TutorialTarget.Find("AcceptOrder") != null ? "AcceptOrder" : "tutorial.order";
                    hint = targetId == "AcceptOrder"
                        ? "Прочитай просьбу Миши и прими заказ. В обучении нет таймера и штрафов."
                        : "Нажми карточку Миши. Перед принятием заказа можно прочитать сообщение и условия.";
                    break;
                case TutorialStep.OpenTasks:
                    _currentTool = ApplicationType.Tasks;
                    heading = "Что нужно сделать";
                    targetId = "App_Tasks";
                    hint = "Открой «Задачи» внизу. Здесь собраны требования клиента; выполненные пункты отмечаются автоматически.";
                    break;
                case TutorialStep.OpenFiles:
                    _currentTool = ApplicationType.Files;
                    heading = "Материалы заказа";
                    targetId = "App_Files";
                    hint = "Изучи список задач, затем открой «Файлы». Там материалы выбранного клиента, их свойства и карантин.";
                    break;
                case TutorialStep.InspectFile:
                    _currentTool = ApplicationType.Files;
                    heading = "Проверяй настоящий тип";
                    // Until the file with id "project" is selected, the frame points at it in the
                    // list; after that it points at the properties button.
                    if (order != null && order.SelectedFileId != "project")
                    {
                        targetId = "tutorial.file";
                        hint = "Выбери проект.pdf.exe слева. Значок и первая часть имени могут скрывать настоящий тип файла.";
                    }
                    else
                    {
                        targetId = "ViewProperties";
                        hint = "Нажми «Свойства». Последнее расширение .exe означает программу: это не PDF. Не запускай её.";
                    }
                    break;
                case TutorialStep.ReadNotes:
                    _currentTool = ApplicationType.Notes;
                    heading = "Шпаргалка под рукой";
                    targetId = "App_Notes";
                    hint = "Открой «Шпаргалку» и прочитай раздел «Файлы». Здесь можно освежить правила проверки в любой момент.";
                    break;
                case TutorialStep.AnalyzeFile:
                    _currentTool = ApplicationType.Scan;
                    heading = "Анализ без запуска";
                    if (order != null && order.SelectedFileId != "project")
                    {
                        _currentTool = ApplicationType.Files;
                        targetId = "tutorial.file";
                        hint = "Для проверки выбери проект.pdf.exe в списке файлов.";
                    }
                    else if (order != null && order.Files["project"].AnalysisStarted)
                    {
                        targetId = "ScanProgress";
                        hint = "Проверка идёт. Дождись результата: анализ ищет опасное поведение. Учебные сроки остаются на паузе.";
                    }
                    else
                    {
                        targetId = "StartScan";
                        hint = "В «Анализе файлов» нажми «Проверить файл». Прочитай результат, прежде чем решать, что делать.";
                    }
                    break;
                case TutorialStep.CollectEvidence:
                    _currentTool = ApplicationType.Scan;
                    heading = "Сохрани доказательства";
                    if (order != null && order.SelectedFileId != "project")
                    {
                        _currentTool = ApplicationType.Files;
                        targetId = "tutorial.file";
                        hint = "Вернись к проект.pdf.exe: доказательства связаны с выбранным файлом.";
                    }
                    else if (order != null)
                    {
                        // Targets the first required evidence item not yet collected, with the
                        // element id "collect." plus the evidence id; if all are collected,
                        // targetId stays empty.
                        foreach (var evidenceId in order.Data.RequiredEvidenceIds)
                        {
                            if (!order.HasEvidence(evidenceId))
                            {
                                targetId = "collect." + evidenceId;
                                hint = "Нажми выделенный факт, чтобы добавить его в отчёт. Нужны и маскировка под PDF, и результат анализа.";
                                break;
                            }
                        }
                    }
                    break;
                case TutorialStep.QuarantineFile:
                    _currentTool = ApplicationType.Scan;
                    heading = "Изолируй угрозу";
                    targetId = "Quarantine";
                    // With another file selected, the frame moves to the file in the Files app
                    // while the hint text stays the same.
                    if (order != null && order.SelectedFileId != "project")
                    {
                        _currentTool = ApplicationType.Files;
                        targetId = "tutorial.file";
                    }
                    hint = "Помести проект.pdf.exe в карантин: он останется изолированным. Полезные текст.pdf и обложка.png оставь в папке.";
                    break;
                case TutorialStep.SendReport:
                    heading = "Отчёт клиенту";
                    targetId = "OpenReport";
                    hint = "Вернись в чат Миши и нажми «Сдать отчёт». Оплата приходит после правильного заключения и доказательств.";
                    // While the report form is shown, a wrong conclusion is pointed out first.
                    // With the right one, the first required item not yet selected is targeted, or
                    // else the submit button.
                    if (TutorialTarget.Find("ReportConclusion") != null && order != null)
                    {
                        if (order.SelectedConclusion != ReportConclusion.DangerousFile)
                        {
                            targetId = "ReportChoice_DangerousFile";
                            hint = "Выбери карточку «Опасный файл». Заключение должно соответствовать результату проверки.";
                        }
                        else
                        {
                            targetId = "SubmitReport";
                            hint = "Все факты выбраны. Нажми «Отправить отчёт»: получишь 120 кредитов и первый опыт.";
                            foreach (var evidenceId in order.Data.RequiredEvidenceIds)
                            {
                                if (!order.IsEvidenceSelected(evidenceId))
                                {
                                    targetId = "report." + evidenceId;
                                    hint = "Нажми выделенное доказательство слева. В отправляемом отчёте нужно отметить оба собранных факта.";
                                    break;
                                }
                            }
                        }
                    }
                    else if (TutorialTarget.Find("OpenReport") == null && TutorialTarget.Find("tutorial.order") != null)
                    {
                        targetId = "tutorial.order";
                    }
                    break;
                case TutorialStep.BuySSD:
                    _currentTool = ApplicationType.Store;
                    heading = "Первое улучшение";
                    targetId = "BuySSD";
                    hint = "Открой магазин и купи SSD за 100 кредитов. Он ускорит анализ, а оставшиеся 20 кредитов сохранятся.";
                    break;
                case TutorialStep.ExplainDeadlines:
                    heading = "Ты готов к смене";
                    targetId = "TutorialContinue";
                    hint = "Таймер начинается при принятии заказа. Лимит — 3 заказа; просрочка снижает рейтинг и списывает штраф. Остаток времени смотри в «Задачах».";
                    break;
            }
            // The notes confirm screen overrides whatever the step's branch chose and points at
            // the continue button.
            if (_notesExplanationPending)
            {
                heading = "Прочитай шпаргалку";
                hint = "Здесь собраны правила проверки. Прочитай раздел «Файлы», затем нажми «Прочитал», чтобы перейти к анализу.";
                targetId = "TutorialContinue";
                _currentTool = ApplicationType.Notes;
            }

            var target = TutorialTarget.Find(targetId);
            // Records whether the step's own element was found before the fallback; the open
            // button below depends on it.
            var targetMissing = target == null;
            if (target == null)
            {
                // Fall back to the required application icon.
                target = TutorialTarget.Find("App_" + _currentTool);
            }
            if (_headingText != null)
            {
                // Shows a 1-based step number over the integer value of Completed; a step whose
                // value is 2 reads "3 / N · heading", where N is that value.
                _headingText.text = ((int)step + 1) + " / " + (int)TutorialStep.Completed + " · " + heading;
            }
            if (_hintText != null)
            {
                _hintText.text = hint;
            }
            if (_continueButton != null)
            {
                // The continue button appears only on the final deadlines step or the notes
                // confirm screen, and its caption matches whichever it is.
                _continueButton.gameObject.SetActive(step == TutorialStep.ExplainDeadlines || _notesExplanationPending);
                if (_continueCaption == null)
                {
                    _continueCaption = _continueButton.GetComponentInChildren<TMP_Text>(true);
                }
                if (_continueCaption != null)
                {
                    _continueCaption.text = _notesExplanationPending ? "Прочитал" : "Начать смену";
                }
            }
            if (_openButton != null)
            {
                // Offers to launch the step's app only when the step's own element was not found,
                // and never in the two cases that use the continue button.
                _openButton.gameObject.SetActive(targetMissing && step != TutorialStep.ExplainDeadlines && !_notesExplanationPending);
            }
            _focusTarget = target;
            PositionFocus(_focusTarget);
        }

        private void PositionFocus(RectTransform target)
        {
            if (_focusFrame == null)
            {
                return;
            }
            // The frame hides when there is no target or the target is inactive in the hierarchy.
            var valid = target != null && target.gameObject.activeInHierarchy;
            _focusFrame.gameObject.SetActive(valid);
            if (!valid)
            {
                return;
            }

            // The frame's parent must be a RectTransform; all coordinates below are in that
            // parent's local space.
            var canvasRect = (RectTransform)_focusFrame.parent;
            target.GetWorldCorners(_corners);
            // World corner 0 is bottom-left and corner 2 is top-right, so min and max bound the
            // target in the parent's space.
            var min = (Vector2)canvasRect.InverseTransformPoint(_corners[0]);
            var max = (Vector2)canvasRect.InverseTransformPoint(_corners[2]);
            // Intersects the target's rectangle with every active RectMask2D on it or its
            // ancestors, so a partly scrolled-out target is framed only where it is visible.
            target.GetComponentsInParent(false, _masks);
            foreach (var mask in _masks)
            {
                mask.rectTransform.GetWorldCorners(_corners);
                var maskMin = (Vector2)canvasRect.InverseTransformPoint(_corners[0]);
                var maskMax = (Vector2)canvasRect.InverseTransformPoint(_corners[2]);
                min = Vector2.Max(min, maskMin);
                max = Vector2.Min(max, maskMax);
            }
            // An empty intersection means the target is fully clipped, so no frame is drawn.
            if (max.x <= min.x || max.y <= min.y)
            {
                _focusFrame.gameObject.SetActive(false);
                return;
            }

            // This UI uses a top-left anchored coordinate space. Convert the
            // already scaled world corners into its anchored position without
            // Unity's screen-space camera caveat: this hint is an overlay.
            _focusFrame.anchoredPosition = new Vector2(
                min.x - canvasRect.rect.xMin - FocusMargin,
                -(canvasRect.rect.yMax - max.y - FocusMargin));
            // Example: with parent rect xMin -960 and yMax 540, min (100, 200) and max (300, 260)
            // give anchored position (1055, -275) and size (210, 70), with the 5-unit margin added
            // on each side.
            _focusFrame.sizeDelta = max - min + new Vector2(FocusMargin * 2f, FocusMargin * 2f);
            if (_focusGroup != null)
            {
                // Alpha swings between 0.56 and 1.0 with a period of about 2.1 s.
                _focusGroup.alpha = 0.78f + 0.22f * Mathf.Sin(Time.unscaledTime * 3f);
            }
        }

        private const float FocusMargin = 5f;

        /// <summary>
        /// On the notes confirm screen this only closes that screen and redraws the guide at once;
        /// otherwise it asks the world to finish the tutorial and reports the result.
        /// </summary>
        public void ContinueTutorial()
        {
            if (World == null)
            {
                return;
            }
            if (_notesExplanationPending)
            {
                _notesExplanationPending = false;
                UpdateGuide();
                return;
            }
            var success = World.TryFinishTutorial(out var message);
            Feedback(success, message);
        }

        /// <summary>
        /// Opens the app chosen by the last UpdateGuide; for the notes app it also opens the files
        /// article that the hints ask the player to read.
        /// </summary>
        public void OpenCurrentTool()
        {
            if (World == null || _desktop == null)
            {
                return;
            }
            _desktop.Open(_currentTool);
            if (_currentTool == ApplicationType.Notes && _notes != null)
            {
                _notes.OpenArticle("files");
            }
        }
    }
}
