/*
 * A base for views that act on the world's selected order, read through World on every access
 * rather than cached. CanWork requires an active order, an unpaused world and no running incident.
 * SelectedFile and SelectedLink turn the order's selected ids into runtime objects, or null when
 * there is no match.
 */
using FixOS.Runtime;
using TMPro;
using UnityEngine;

namespace FixOS.UI
{
    // Base view for applications that work on the selected order.
    public abstract class OrderApplicationView : SessionView
    {
        [SerializeField] private TMP_Text _clientContextText;
        protected OrderRuntime Order { get { return World==null?null:World.SelectedOrder; } }
        protected bool CanWork { get { return World!=null&&Order!=null&&Order.IsActive&&!World.IsPaused&&!World.Incident.IsActive; } }
        protected FileRuntime SelectedFile
        { get { return Order==null||!Order.Files.TryGetValue(Order.SelectedFileId,out FileRuntime file)?null:file; } }
        protected LinkRuntime SelectedLink
        { get { return Order==null||!Order.Links.TryGetValue(Order.SelectedLinkId,out LinkRuntime link)?null:link; } }
        protected void RefreshContext()
        {
            // With no order selected, the text prompts the user to pick one in FixTasks or
            // HelpHub; otherwise it shows the client name and order title.
            SetContext(Order==null?"Выберите заказ в FixTasks или HelpHub":Order.Data.ClientName+" / "+Order.Data.Title);
        }
        protected void SetContext(string text)
        {
            if(_clientContextText!=null)_clientContextText.text=text;
        }
    }
}
