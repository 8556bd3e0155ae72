/*
 * Lists the current order's files as rows and shows the selected file's name, properties and
 * preview, along with the actions its state allows. A file's real kind and description appear only
 * after its properties have been viewed; a disguised file is listed as a document until then. Row
 * clicks and every action go to World (SelectFile, TryViewProperties, TryMoveFile), and the result
 * goes to Feedback. The action methods never call Refresh themselves. Refresh throws away all rows
 * and rebuilds them each time.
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
    public class FilesApplication : OrderApplicationView
    {
        [SerializeField] private DesktopController _desktop;
        [SerializeField] private VisualLibrary _visuals;
        [SerializeField] private ListItemView _rowPrefab;
        [SerializeField] private Transform _filesRoot;
        [SerializeField] private TMP_Text _fileNameText;
        [SerializeField] private TMP_Text _propertiesText;
        [SerializeField] private Image _previewImage;
        [SerializeField] private Button _propertiesButton;
        [SerializeField] private Button _scannerButton;
        [SerializeField] private Button _quarantineButton;
        [SerializeField] private Button _deleteButton;
        [SerializeField] private Button _restoreButton;
        /// <summary>
        /// Rows built by the last Refresh; they are cleared and recreated on every call, so no row
        /// outlives a change of order or file state.
        /// </summary>
        private readonly List<ListItemView> _rows = new List<ListItemView>();

        protected override void Refresh()
        {
            RefreshContext();
            ListViewUtility.Clear(_rows);

            if (Order != null)
            {
                // Copied into a local so each row's click handler keeps the id of the order it was
                // built for.
                var orderId = Order.Id;
                foreach (var file in Order.Files.Values)
                {
                    var row = ListViewUtility.Create(_rowPrefab, _filesRoot, _rows);
                    if (row == null)
                    {
                        continue;
                    }

                    // The icon key ignores PropertiesViewed: a disguised file keeps the document
                    // icon even after its label switches to the real kind. Other files use "file_"
                    // plus the lowercased kind, for example Archive gives "file_archive".
                    row.Setup(
                        file.Data.Name,
                        // A disguised file reads as a document until its properties are viewed.
                        Kind(file.Data.DisguisedAsDocument && !file.PropertiesViewed ? FileKind.Document : file.Data.Kind),
                        Location(file.Location),
                        () => World.SelectFile(orderId, file.Data.Id),
                        _visuals != null
                            ? _visuals.Get(file.Data.DisguisedAsDocument ? "file_document" : "file_" + file.Data.Kind.ToString().ToLowerInvariant())
                            : null);

                    // Only the "project" file of the tutorial order is tagged, so the tutorial
                    // points at exactly that row.
                    if (Order.Data.Kind == OrderKind.Tutorial && file.Data.Id == "project")
                    {
                        TutorialTarget.Assign(row.gameObject, "tutorial.file");
                    }

                    // Selection is by reference to the SelectedFile object, so only the matching
                    // entry of this order lights up.
                    row.SetSelected(file == SelectedFile);
                }
            }

            var selected = SelectedFile;
            // Properties can be opened once per file; after that the button hides.
            SetButton(_propertiesButton, selected != null && !selected.PropertiesViewed);
            // The scanner stays available for a trashed or quarantined file once its analysis is
            // done, so earlier results can still be opened.
            SetButton(_scannerButton, selected != null &&
                (selected.Location == FileLocation.Available || selected.AnalysisCompleted));
            // Quarantine needs the properties viewed first, while delete does not; restore applies
            // to any location other than the client folder.
            SetButton(_quarantineButton, selected != null && selected.PropertiesViewed && selected.Location == FileLocation.Available);
            SetButton(_deleteButton, selected != null && selected.Location == FileLocation.Available);
            SetButton(_restoreButton, selected != null && selected.Location != FileLocation.Available);

            if (_fileNameText != null)
            {
                _fileNameText.text = selected != null ? selected.Data.Name : "Файл не выбран";
            }

            if (_propertiesText != null)
            {
                _propertiesText.text = selected == null
                    ? ""
                    : selected.PropertiesViewed
                        ? "Настоящий тип: " + Kind(selected.Data.Kind) + "\n" +
                          selected.Data.Description +
                          "\nРасположение: " + Location(selected.Location)
                        : "Нажмите «Свойства», чтобы изучить файл";
            }

            if (_previewImage != null)
            {
                var sprite = selected != null && _visuals != null
                    ? _visuals.Get(selected.Data.PreviewId)
                    : null;
                _previewImage.sprite = sprite;
                // The preview sprite is assigned but hidden while the file sits in trash or
                // quarantine.
                _previewImage.enabled = sprite != null && selected.Location == FileLocation.Available;
            }
        }

        /// <summary>
        /// Visibility depends on relevance and an active order, while interactability depends only
        /// on CanWork, so a button can appear yet be disabled.
        /// </summary>
        private void SetButton(Button button, bool relevant)
        {
            if (button == null)
            {
                return;
            }

            button.gameObject.SetActive(relevant && Order != null && Order.IsActive);
            button.interactable = CanWork;
        }

        public void ViewProperties()
        {
            if (SelectedFile == null)
            {
                return;
            }

            var handled = World.TryViewProperties(
                Order.Id,
                SelectedFile.Data.Id,
                out var message);
            Feedback(handled, message);
        }

        /// <summary>
        /// Only switches the desktop to the Scan application; nothing about the file is passed here
        /// or sent to World.
        /// </summary>
        public void OpenScanner()
        {
            if (SelectedFile != null && _desktop != null)
            {
                _desktop.Open(ApplicationType.Scan);
            }
        }

        public void DeleteFile()
        {
            Move(FileLocation.Trash);
        }

        public void RestoreFile()
        {
            Move(FileLocation.Available);
        }

        public void QuarantineFile()
        {
            Move(FileLocation.Quarantine);
        }

        /// <summary>
        /// All three moves go through the same World call with the target location; World decides
        /// whether the move is allowed, and its message is reported either way.
        /// </summary>
        private void Move(FileLocation location)
        {
            if (SelectedFile == null)
            {
                return;
            }

            var handled = World.TryMoveFile(
                Order.Id,
                SelectedFile.Data.Id,
                location,
                out var message);
            Feedback(handled, message);
        }

        /// <summary>
        /// Any kind other than the three listed, Document included, gets the document label.
        /// </summary>
        private static string Kind(FileKind kind)
        {
            switch (kind)
            {
                case FileKind.Application: return "Приложение";
                case FileKind.Archive: return "Архив";
                case FileKind.Image: return "Изображение";
                default: return "Документ";
            }
        }

        /// <summary>
        /// Available and any other unlisted location get the client-folder label.
        /// </summary>
        private static string Location(FileLocation location)
        {
            switch (location)
            {
                case FileLocation.Trash: return "Корзина";
                case FileLocation.Quarantine: return "Карантин";
                default: return "Папка клиента";
            }
        }
    }
}
