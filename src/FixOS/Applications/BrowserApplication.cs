/*
 * Shows an in-game browser with three views: the hub list, one order's link page, and an official
 * help page. The open methods set the flags and stored order and link ids, then call Refresh.
 * Refresh turns those flags plus World state into panel and button visibility and into the address
 * and page text. Refresh also falls back to the hub when the day changes, or when another order
 * gets selected while an order page is open. Order pages need World.TryViewPage to succeed, and
 * during an active incident the official help page needs World.TryCheckOfficialHelp to succeed.
 */
using FixOS.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FixOS.Applications
{
    public class BrowserApplication : SessionView
    {
        [SerializeField] private GameObject _helpHubPanel;
        [SerializeField] private GameObject _pagePanel;
        [SerializeField] private TMP_Text _addressText;
        [SerializeField] private TMP_Text _pageText;
        [SerializeField] private Button _trustedButton;
        [SerializeField] private Button _officialHelpButton;
        /// <summary>
        /// Identify the order link the page panel shows; Refresh looks the link up again from these
        /// ids on every call rather than holding the link object.
        /// </summary>
        private string _pageOrderId = "";
        private string _pageLinkId = "";
        private bool _showingPage;
        private bool _showingOfficialHelp;
        private bool _trusted;
        /// <summary>
        /// Day the current view state belongs to; it starts at 0, so the first Refresh on any other
        /// day resets both page flags.
        /// </summary>
        private int _shownDay;

        protected override void Refresh()
        {
            if (World == null)
            {
                return;
            }

            // A new day always returns to the hub, so a page opened on an earlier day is not left
            // on screen.
            if (_shownDay != World.CurrentDay)
            {
                _shownDay = World.CurrentDay;
                _showingPage = false;
                _showingOfficialHelp = false;
            }

            // Selecting a different order elsewhere closes an order page; the official help page
            // is not tied to an order, so it survives selection changes.
            if (_showingPage && !_showingOfficialHelp && World.SelectedOrderId != _pageOrderId)
            {
                _showingPage = false;
            }

            if (_helpHubPanel != null)
            {
                _helpHubPanel.SetActive(!_showingPage);
            }

            if (_pagePanel != null)
            {
                _pagePanel.SetActive(_showingPage);
            }

            if (_trustedButton != null)
            {
                // Offered only on an order page opened in the plain mode; once the trusted variant
                // is shown the button hides.
                _trustedButton.gameObject.SetActive(
                    _showingPage && !_showingOfficialHelp && !_trusted
                );
            }

            if (_officialHelpButton != null)
            {
                // Shown on an order page only while an incident is active, since that is when
                // OpenOfficialHelp requires a World check.
                _officialHelpButton.gameObject.SetActive(
                    _showingPage && !_showingOfficialHelp && World.Incident.IsActive
                );
            }

            // In hub view only the address is rewritten; the page text keeps whatever it last held
            // because the page panel is hidden.
            if (!_showingPage)
            {
                if (_addressText != null)
                {
                    _addressText.text = "https://help-hub.test/orders";
                }
                return;
            }

            if (_showingOfficialHelp)
            {
                if (_addressText != null)
                {
                    _addressText.text = "https://help-hub.test/support";
                }

                if (_pageText != null)
                {
                    _pageText.text =
                        "Центр помощи HelpHub\n\n" +
                        "Ограничений на выплаты нет. Код входа для проверки выплат не требуется.\n\n" +
                        "Проверьте собственные сеансы и сообщите о мошенническом обращении.";
                }

                return;
            }

            var order = World.GetOrder(_pageOrderId);
            // If the order or link id no longer resolves, panels and buttons are already set, but
            // the address and page text keep their previous values.
            if (order == null || !order.Links.TryGetValue(_pageLinkId, out var link))
            {
                return;
            }

            if (_addressText != null)
            {
                // The trust flag picks one of the link's two variants; after OpenTrustedPage both
                // address and text come from the Trusted fields.
                _addressText.text = _trusted ? link.Data.TrustedUrl : link.Data.Url;
            }

            if (_pageText != null)
            {
                _pageText.text = _trusted ? link.Data.TrustedPageText : link.Data.PageText;
            }
        }

        public void OpenHelpHub()
        {
            _showingPage = false;
            _showingOfficialHelp = false;
            Refresh();
        }

        public void OpenSelectedPage()
        {
            OpenPage(false);
        }

        public void OpenTrustedPage()
        {
            OpenPage(true);
        }

        /// <summary>
        /// Stores the selected order and link first, then asks World whether the page may be
        /// viewed; on failure the stored ids and trust flag stay, but the view drops back to the
        /// hub and the message still goes to Feedback.
        /// </summary>
        private void OpenPage(bool trusted)
        {
            if (World == null || World.SelectedOrder == null)
            {
                return;
            }

            _pageOrderId = World.SelectedOrderId;
            _pageLinkId = World.SelectedOrder.SelectedLinkId;
            _trusted = trusted;
            _showingOfficialHelp = false;
            _showingPage = true;

            var success = World.TryViewPage(_pageOrderId, _pageLinkId, trusted, out var message);
            
            if (!success)
            {
                _showingPage = false;
            }
            Feedback(success, message);
            Refresh();
        }

        public void OpenOfficialHelp()
        {
            if (World == null)
            {
                return;
            }

            // Outside an active incident the help page opens without any World check and without
            // feedback.
            if (World.Incident.IsActive)
            {
                var checkedHelp = World.TryCheckOfficialHelp(out var message);
                Feedback(checkedHelp, message);
                if (!checkedHelp)
                {
                    return;
                }
            }

            _showingPage = true;
            _showingOfficialHelp = true;
            Refresh();
        }
    }
}
