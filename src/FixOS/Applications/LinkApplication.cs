/*
 * Drives the link check for the link chosen in the current order context, which RefreshContext
 * loads before anything is read. The analyze, open-page and trusted-page buttons each disappear
 * once that step has been recorded for the link, and all of them work only while CanWork is true.
 * Analyze runs only when the typed address matches the link's own URL; the result then names the
 * link's host, the host of any redirect and, when LinkProOwned is true, World's domain comparison.
 */
using FixOS.Data;
using FixOS.Desktop;
using FixOS.Runtime;
using FixOS.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FixOS.Applications
{
    /// <summary>Link check applied to the address supplied with the selected order, compared against its trusted source.</summary>
    public class LinkApplication : OrderApplicationView
    {
        [SerializeField] private DesktopController _desktop;
        [SerializeField] private BrowserApplication _browser;
        [SerializeField] private TMP_InputField _addressInput;
        [SerializeField] private TMP_Text _resultsText;
        [SerializeField] private TMP_Text _trustedSourceText;
        [SerializeField] private Button _analyzeButton;
        [SerializeField] private Button _pageButton;
        [SerializeField] private Button _trustedButton;

        protected override void Refresh()
        {
            RefreshContext();
            LinkRuntime supplied = SelectedLink;
            // Every step needs a link from an order that is still active; finished orders show the
            // results without any action buttons.
            bool active = supplied != null && Order.IsActive;
            if (_analyzeButton != null) { _analyzeButton.gameObject.SetActive(active && !supplied.Analyzed); _analyzeButton.interactable = CanWork; }
            if (_pageButton != null) _pageButton.gameObject.SetActive(active && !supplied.PageViewed);
            if (_trustedButton != null) _trustedButton.gameObject.SetActive(active && !supplied.TrustedPageViewed);
            if (_pageButton != null) _pageButton.interactable = CanWork;
            if (_trustedButton != null) _trustedButton.interactable = CanWork;
            // Editing is allowed only before analysis; afterwards the address is fixed.
            if (_addressInput != null) _addressInput.interactable = CanWork && supplied != null && !supplied.Analyzed;
            // Overwrites the field with the link's URL on every refresh without raising change
            // events, so any edit lasts only until the next Refresh.
            if (_addressInput != null) _addressInput.SetTextWithoutNotify(supplied != null ? supplied.Data.Url : "");
            if (_resultsText != null)
            {
                _resultsText.text = supplied == null ? "Выберите ссылку из заказа" : !supplied.Analyzed ? "Нажмите «Проверить»" : "Домен: " + Domain(supplied.Data.Url) + "\n" +
                    "Перенаправление: " + (string.IsNullOrEmpty(supplied.Data.RedirectUrl) ? "Не обнаружено" : Domain(supplied.Data.RedirectUrl)) + "\n" + "HTTPS описывает соединение. Сопоставьте сведения со страницей и известным источником." + (World.LinkProOwned ? "\n\n" + World.CompareLinkDomains(supplied.Data) : "");
            }
            if (_trustedSourceText != null) _trustedSourceText.text = supplied == null ? "" : supplied.TrustedPageViewed ? supplied.Data.TrustedUrl + "\n" + supplied.Data.TrustedPageText : "Сопоставь адрес с официальным сайтом";
        }

        public void Analyze()
        {
            if (SelectedLink == null) return;
            // The typed text loses surrounding whitespace and trailing slashes, and the link URL
            // loses trailing slashes. The comparison ignores case, so a differently cased address
            // with a trailing slash still matches.
            string requested = _addressInput != null ? _addressInput.text.Trim().TrimEnd('/') : SelectedLink.Data.Url;
            if (!System.String.Equals(requested, SelectedLink.Data.Url.TrimEnd('/'), System.StringComparison.OrdinalIgnoreCase)) { Feedback(false, "Для этого адреса нет сценарных сведений. Используйте ссылку выбранного заказа"); return; }
            bool ok = World.TryAnalyzeLink(Order.Id, SelectedLink.Data.Id, out string message);
            Feedback(ok, message);
        }
        public void OpenPage()
        { if (_desktop != null) _desktop.Open(ApplicationType.Browser); if (_browser != null) _browser.OpenSelectedPage(); }
        public void OpenTrustedBookmark()
        { if (_desktop != null) _desktop.Open(ApplicationType.Browser); if (_browser != null) _browser.OpenTrustedPage(); }
        private static string Domain(string url)
        {
            // Returns the host of an absolute URL; anything that does not parse is shown
            // unchanged.
            return System.Uri.TryCreate(url, System.UriKind.Absolute, out System.Uri uri) ? uri.Host : url;
        }
    }
}
