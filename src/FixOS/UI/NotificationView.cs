/*
 * Queues game notices, plus failed-action feedback, and shows them as one toast at a time. It
 * follows the session for world swaps and feedback, and the current world for NoticeRaised. Update
 * hides the toast layer while the game is paused, after the day ends or while a story letter is
 * open. Otherwise it spawns the next queued notice, fades it in over 0.18 seconds, and closes it
 * after 8 seconds for errors and warnings or 5 for other notices; hovering pauses that count.
 * Opening a toast leads either to the order in the browser or to the incident panel.
 */
using FixOS.Applications;
using FixOS.Desktop;
using FixOS.Data;
using FixOS.Runtime;
using System.Collections.Generic;
using UnityEngine;

namespace FixOS.UI
{
    // Pending notices are shown one temporary card at a time.
    public class NotificationView : MonoBehaviour
    {
        [SerializeField] private GameSession _gameSession;
        [SerializeField] private NotificationToast _toastPrefab;
        [SerializeField] private Transform _root;
        [SerializeField] private DesktopController _desktop;
        [SerializeField] private HelpHubController _helpHub;
        [SerializeField] private SecurityIncidentController _incident;
        private readonly Queue<GameNotice> _pending=new Queue<GameNotice>();
        private GameWorld _world;
        private NotificationToast _current;
        private float _age,_fadeAge;
        private int _noticeDay;
        private void OnEnable()
        {
            if(_gameSession==null)return;
            // Bind is also called right away, so an existing world is subscribed without waiting
            // for WorldReady.
            _gameSession.WorldReady+=Bind;_gameSession.ActionFeedback+=ShowFeedback;Bind(_gameSession.World);
        }
        private void Bind(GameWorld world)
        {
            if(_world!=null)_world.NoticeRaised-=ShowNotice;
            _world=world;if(_world!=null)_world.NoticeRaised+=ShowNotice;
        }
        private void ShowNotice(GameNotice notice)
        {
            // When the day changes, the current toast and every queued notice are dropped before
            // the new notice is handled.
            if(_world!=null&&_noticeDay!=_world.CurrentDay){_noticeDay=_world.CurrentDay;Close();_pending.Clear();}
            // A repeat of the notice on screen restarts its timeout instead of queuing. A repeat
            // of a notice already queued is ignored.
            if(_current!=null&&Same(_current.Notice,notice)){_age=0;return;}
            foreach(GameNotice pending in _pending)if(Same(pending,notice))return;
            _pending.Enqueue(notice);
        }
        private static bool Same(GameNotice first,GameNotice second)
        {
            // Two notices count as the same when their title, text and order id all match; their
            // type is not compared.
            return first.Title==second.Title&&first.Text==second.Text&&first.OrderId==second.OrderId;
        }
        private void ShowFeedback(bool success,string message)
        {
            // Only failures that carry a message become error notices; successes are ignored.
            if(!success&&!string.IsNullOrEmpty(message))ShowNotice(new GameNotice("Действие недоступно",message,NoticeType.Error,""));
        }
        private void Update()
        {
            if(_world==null||_root==null||_toastPrefab==null)return;
            // Hiding the root keeps the current toast alive. The return below also freezes its
            // timer in those states.
            _root.gameObject.SetActive(!_world.IsPaused&&!_world.DayFinished&&!_world.StoryLetterOpen);
            if(_world.DayFinished)
            {
                // The end of the day discards the shown toast and the whole queue.
                Close();_pending.Clear();
                return;
            }
            if(_world.IsPaused||_world.StoryLetterOpen)return;
            if(_current==null&&_pending.Count>0)
            {
                GameNotice notice=_pending.Dequeue();
                _current=Instantiate(_toastPrefab,_root);
                // The open button works if the notice names an order or an incident is running.
                bool canOpen=!string.IsNullOrEmpty(notice.OrderId)||_world.Incident.IsActive;
                _current.Setup(notice,canOpen,OpenCurrent,Close);
                _age=0;_fadeAge=0;
            }
            if(_current==null)return;
            // Unscaled time keeps the timeout independent of the time scale. Hovering freezes the
            // age but not the fade-in.
            if(!_current.Hovered)_age+=Time.unscaledDeltaTime;
            _fadeAge+=Time.unscaledDeltaTime;
            // Example: after 0.09 s the opacity is 0.5, and it reaches 1 at 0.18 s.
            _current.SetOpacity(Mathf.Min(1f,_fadeAge/.18f));
            float delay=_current.Notice.Type==NoticeType.Error||_current.Notice.Type==NoticeType.Warning?8f:5f;
            if(_age>=delay)Close();
        }

        private void OpenCurrent()
        {
            if(_current==null||_world==null)return;
            string orderId=_current.Notice.OrderId;
            if(!string.IsNullOrEmpty(orderId))
            {
                // An open incident panel is closed before the browser is shown on the order.
                if(_world.Incident.IsActive&&_incident!=null)_incident.ClosePanel();
                if(_desktop!=null)_desktop.Open(ApplicationType.Browser);
                if(_helpHub!=null)_helpHub.OpenOrder(orderId);
            }
            else if(_world.Incident.IsActive&&_incident!=null)
            {
                _incident.OpenPanel();
            }
            Close();
        }
        public void Close()
        {
            if(_current==null)return;
            // The card is deactivated first so it vanishes at once, because Destroy only takes
            // effect at the end of the frame.
            _current.gameObject.SetActive(false);
            Destroy(_current.gameObject);
            _current=null;
        }
        private void OnDisable()
        {
            if(_gameSession!=null){_gameSession.WorldReady-=Bind;_gameSession.ActionFeedback-=ShowFeedback;}
            if(_world!=null)_world.NoticeRaised-=ShowNotice;
        }
    }
}
