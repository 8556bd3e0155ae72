/*
 * Shows the guide topics from DefaultNotes.Ids as a list, with the current topic marked and its
 * title and body shown. OnEnable reopens the current topic each time the window appears.
 * OpenArticle ignores ids without a title; for a valid id it switches the topic, reports the read
 * to World when one exists, and rebuilds the list.
 */
using System.Collections.Generic;
using FixOS.Data;
using FixOS.UI;
using TMPro;
using UnityEngine;

namespace FixOS.Applications
{
    /// <summary>User-guide topics listed by title; opening one shows its text and marks it as read.</summary>
    public class NotesApplication : SessionView
    {
        [SerializeField] private ListItemView _rowPrefab;
        [SerializeField] private Transform _categoriesRoot;
        [SerializeField] private TMP_Text _titleText;
        [SerializeField] private TMP_Text _bodyText;
        private readonly List<ListItemView> _rows = new List<ListItemView>();
        /// <summary>
        /// Starting topic, shown on first enable provided DefaultNotes gives it a title.
        /// </summary>
        private string _articleId = "files";

        protected override void OnEnable() { base.OnEnable(); OpenArticle(_articleId); }
        protected override void Refresh()
        {
            ListViewUtility.Clear(_rows);
            foreach (string id in DefaultNotes.Ids)
            {
                ListItemView row = ListViewUtility.Create(_rowPrefab, _categoriesRoot, _rows);
                if (row != null) row.Setup(DefaultNotes.Title(id), "", id == _articleId ? "Открыто" : "", () => OpenArticle(id), null, true);
            }
            if (_titleText != null) _titleText.text = DefaultNotes.Title(_articleId);
            if (_bodyText != null)
            {
                _bodyText.text = DefaultNotes.Body(_articleId);
                var layout = _bodyText.GetComponent<UnityEngine.UI.LayoutElement>();
                // The body is at least 540 tall, otherwise the measured text height plus 20; text
                // needing 800 gets 820. The width is clamped to 1 so measuring never uses a zero
                // width.
                if (layout != null) layout.preferredHeight = Mathf.Max(540f, _bodyText.GetPreferredValues(_bodyText.text, Mathf.Max(1f, _bodyText.rectTransform.rect.width), 10000f).y + 20f);
            }
        }
        public void OpenArticle(string id)
        {
            if (string.IsNullOrEmpty(DefaultNotes.Title(id))) return;
            _articleId = id;
            if (World != null) World.ReadArticle(id);
            Refresh();
        }
    }
}
