/*
 * Binds a view to the session's current world and rebinds it on WorldReady. StateChanged and
 * TimeChanged only set flags. FlushRefresh, hooked to Canvas.preWillRenderCanvases, then runs
 * Refresh and RefreshTime at most once each per canvas render, however many events arrived.
 * Subclasses implement Refresh, may override RefreshTime, and report action results through
 * Feedback.
 */
using FixOS.Runtime;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace FixOS.UI
{
    // Base view bound to the game world; refreshes are batched until the canvases render.
    public abstract class SessionView : MonoBehaviour
    {
        [SerializeField] private GameSession _gameSession;
        private GameWorld _boundWorld;
        private bool _refreshPending,_timePending;
        protected abstract void Refresh();
        protected GameSession Session { get { return _gameSession; } }
        protected GameWorld World { get { return _boundWorld; } }
        protected virtual bool AnimateTime { get { return false; } }
        protected virtual void OnEnable()
        {
            if (_gameSession == null) return;
            Canvas.preWillRenderCanvases += FlushRefresh;
            _gameSession.WorldReady+=BindWorld;
            BindWorld(_gameSession.World);
        }
        protected virtual void OnDisable()
        {
            Canvas.preWillRenderCanvases -= FlushRefresh;
            if(_gameSession!=null)_gameSession.WorldReady-=BindWorld;
            if(_boundWorld!=null){_boundWorld.StateChanged-=QueueRefresh;_boundWorld.TimeChanged-=QueueTime;}
            // Pending flags are cleared so that re-enabling starts from a fresh bind instead of a
            // stale flush.
            _boundWorld=null;_refreshPending=_timePending=false;
        }
        private void BindWorld(GameWorld world)
        {
            // Unsubscribing from the previous world means a world swap leaves no handlers on the
            // old one.
            if(_boundWorld!=null){_boundWorld.StateChanged-=QueueRefresh;_boundWorld.TimeChanged-=QueueTime;}
            _boundWorld=world;if(_boundWorld==null)return;
            _boundWorld.StateChanged+=QueueRefresh;_boundWorld.TimeChanged+=QueueTime;
            // Binding refreshes at once instead of waiting for a render. Resetting the last second
            // to −1 makes the next time event queue a time refresh.
            _lastTimeSecond=-1;Refresh();RefreshTime();
        }
        private void QueueRefresh() { _refreshPending=true; }
        private void QueueTime()
        {
            // Unless AnimateTime is set, a time refresh is queued only when the whole second
            // changes. For example, going from 12.3 to 12.9 stays at second 12 and queues nothing.
            long second=(long)System.Math.Floor(_boundWorld.ElapsedSeconds);
            if(AnimateTime||second!=_lastTimeSecond)_timePending=true;
            _lastTimeSecond=second;
        }
        private long _lastTimeSecond=-1;
        private void FlushRefresh()
        {
            if(_boundWorld==null)return;
            bool refresh=_refreshPending,time=_timePending;
            // Flags are cleared before the calls, so events raised during Refresh queue another
            // flush instead of being lost.
            _refreshPending=_timePending=false;
            if(refresh)Refresh();
            if(time)RefreshTime();
        }
        protected virtual void RefreshTime() { }
        protected void Feedback(bool success,string message)
        {
            if(_gameSession!=null)_gameSession.Feedback(success,message);
        }
    }
}
