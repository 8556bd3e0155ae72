/*
 * Lists the selected order's evidence in one of two modes chosen by _reportSelection. In
 * collection mode it shows only evidence whose source is the item selected in the configured
 * application and whose condition the world reports as met, and a click collects it. In report
 * mode it shows only evidence already collected, and a click toggles whether that evidence is
 * selected for the report. Every Refresh returns the old rows to the pool through ListViewUtility
 * and builds the list again.
 */
using FixOS.Data;
using FixOS.Runtime;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace FixOS.UI
{
    // Evidence is collected from the selected target; the report view lists only collected evidence.
    public class EvidencePanel : OrderApplicationView
    {
        [SerializeField] private ApplicationType _application;
        [SerializeField] private bool _reportSelection;
        [SerializeField] private ListItemView _rowPrefab;
        [SerializeField] private Transform _rowsRoot;
        private readonly List<ListItemView> _rows=new List<ListItemView>();
        protected override void Refresh()
        {
            RefreshContext();
            ListViewUtility.Clear(_rows);
            if(Order==null) return;
            string orderId=Order.Id;
            foreach(EvidenceData evidence in Order.Data.Evidence)
            {
                // In collection mode the application decides which selection must match the
                // source: Scan and Files compare the selected file, Guard the selected session,
                // and any other application the selected link.
                if(!_reportSelection
                    &&((_application==ApplicationType.Scan||_application==ApplicationType.Files)?Order.SelectedFileId!=evidence.SourceId:
                    _application==ApplicationType.Guard?Order.SelectedSessionId!=evidence.SourceId:Order.SelectedLinkId!=evidence.SourceId)) continue;
                if(!_reportSelection&&!World.IsConditionMet(Order,evidence.Condition))
                {
                    continue;
                }
                if (_reportSelection && !Order.HasEvidence(evidence.Id))
                {
                    continue;
                }
                ListItemView row=ListViewUtility.Create(_rowPrefab,_rowsRoot,_rows);
                if(row==null)continue;
                // The source label tries files, then links, then sessions by the same id, and
                // falls back to a generic order-data label when none match.
                string source=Order.Files.TryGetValue(evidence.SourceId,out FileRuntime file)?file.Data.Name:
                    Order.Links.TryGetValue(evidence.SourceId,out LinkRuntime link)?link.Data.Url:
                    Order.Sessions.TryGetValue(evidence.SourceId,out SessionRuntime session)?session.Data.Device:"Данные заказа";
                string status=_reportSelection
                    ?(Order.IsEvidenceSelected(evidence.Id)?"Выбрано":"Выбрать")
                    :(Order.HasEvidence(evidence.Id)?"Добавлено":"Добавить в отчёт");
                // The click captures the order id instead of the runtime object, so Choose looks
                // the order up again when the click happens. Rows are clickable only while CanWork
                // holds.
                row.Setup(evidence.Text,"Источник: "+source,
                    status,()=>Choose(orderId,evidence.Id),null,CanWork);
                // Tutorial orders tag each row with the evidence id, prefixed "report." or
                // "collect." according to the mode.
                if(Order.Data.Kind==OrderKind.Tutorial)TutorialTarget.Assign(row.gameObject,(_reportSelection?"report.":"collect.")+evidence.Id);
                // Called after Setup, because Setup resets the selection highlight to off.
                row.SetSelected(_reportSelection?Order.IsEvidenceSelected(evidence.Id):Order.HasEvidence(evidence.Id));
            }
        }
        private void Choose(string orderId,string id)
        {
            // Returns quietly if the order no longer exists. In report mode the call requests the
            // opposite of the current selection state. Either way, the world's result and message
            // go to Feedback.
            OrderRuntime order=World.GetOrder(orderId); if(order==null)return;
            bool ok=_reportSelection
                ?World.TrySelectEvidence(orderId,id,!order.IsEvidenceSelected(id),out string message)
                :World.TryCollectEvidence(orderId,id,out message);
            Feedback(ok,message);
        }
    }
}
