/*
 * A scanner view analyses and quarantines the selected file of the current order. Refresh sets
 * file name, analysis text and button states. RefreshTime sets the parts that follow analysis
 * progress, the progress bar and status line, and Refresh ends by calling it. AnimateTime is
 * overridden to true. Scans, batch scans and quarantine moves are asked of World, and the answers
 * are passed to Feedback.
 */
using FixOS.Data;
using FixOS.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FixOS.Applications
{
    /// <summary>
    /// Сканер и карантин. Работает с выбранным файлом заказа.
    /// </summary>
    public class ScanApplication : OrderApplicationView
    {
        [SerializeField] private TMP_Text _fileNameText;
        [SerializeField] private TMP_Text _statusText;
        [SerializeField] private TMP_Text _analysisText;
        [SerializeField] private Slider _progressBar;
        [SerializeField] private Button _scanButton;
        [SerializeField] private Button _quarantineButton;
        [SerializeField] private Button _chooseFileButton;
        [SerializeField] private Button _batchScanButton;
        protected override bool AnimateTime => true;

        protected override void Refresh()
        {
            RefreshContext();
            FixOS.Runtime.FileRuntime file = SelectedFile;

            if (_fileNameText != null) _fileNameText.text = file != null ? file.Data.Name : "Выберите файл в FixFiles";
            if (_analysisText != null) _analysisText.text = file != null && file.AnalysisCompleted ? file.Data.Analysis : "Результаты появятся после анализа";

            // A scan can start only for a file that is neither started nor finished and is not in
            // the trash.
            if (_scanButton != null) _scanButton.interactable = CanWork && file != null && !file.AnalysisStarted && !file.AnalysisCompleted && file.Location != FileLocation.Trash;
            // The button stays visible during a running scan, disabled, and disappears once
            // analysis completes.
            if (_scanButton != null) _scanButton.gameObject.SetActive(file != null && !file.AnalysisCompleted);
            if (_quarantineButton != null) _quarantineButton.interactable = CanWork && file != null && file.Location != FileLocation.Quarantine;
            // Quarantine is offered only after analysis completes, for an active order, and for a
            // file not already quarantined.
            if (_quarantineButton != null) _quarantineButton.gameObject.SetActive(file != null && file.AnalysisCompleted && file.Location != FileLocation.Quarantine && Order.IsActive);
            if (_chooseFileButton != null) _chooseFileButton.gameObject.SetActive(Order != null && Order.Files.Count > 1);
            if (_batchScanButton != null)
            {
                bool hasWaitingFile = false;
                if (Order != null)
                {
                    // The batch button needs at least one file still waiting for a scan and not in
                    // the trash.
                    foreach (FixOS.Runtime.FileRuntime candidate in Order.Files.Values)
                    {
                        if (!candidate.AnalysisStarted && !candidate.AnalysisCompleted && candidate.Location != FileLocation.Trash)
                            hasWaitingFile = true;
                    }
                }

                // Batch scanning also needs RAM to be owned and the order to have more than one
                // file.
                _batchScanButton.gameObject.SetActive(World != null && World.RAMOwned && Order != null && Order.Files.Count > 1 && hasWaitingFile);
                _batchScanButton.interactable = CanWork;
            }
            RefreshTime();
        }

        protected override void RefreshTime()
        {
            FixOS.Runtime.FileRuntime file = SelectedFile;
            if (_progressBar != null) _progressBar.value = file != null ? file.AnalysisProgress : 0f;
            // Status order: no file, then the finished verdict from IsDangerous, then running,
            // then ready.
            if (_statusText != null)
                _statusText.text = file == null ? "Ожидание" :
                    file.AnalysisCompleted ? (file.Data.IsDangerous ? "Обнаружено опасное поведение" : "Известных угроз не обнаружено") :
                    file.AnalysisStarted ? "Анализ..." : "Готов к проверке";
        }

        public void StartScan()
        {
            if (SelectedFile == null)
                return;
            bool ok = World.TryStartScan(Order.Id, SelectedFile.Data.Id, out string message);
            Feedback(ok, message);
        }

        public void StartBatchScan()
        {
            if (Order == null)
                return;

            bool ok = World.TryStartBatchScan(Order.Id, out string message);
            Feedback(ok, message);
        }

        public void Quarantine()
        {
            if (SelectedFile == null)
                return;
            // The file is moved to quarantine through World. Whether the move is allowed is
            // decided there and reported through Feedback.
            bool ok = World.TryMoveFile(Order.Id, SelectedFile.Data.Id, FileLocation.Quarantine, out string message);
            Feedback(ok, message);
        }
    }
}
