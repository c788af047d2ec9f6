/*
 * Batches events. The first Enqueue into an empty list starts a one-shot timer, and later events
 * are collected under a lock. When the timer fires, all collected events go to DeQueued
 * subscribers in one EventsPurgedArgs on a thread-pool thread. The list is cleared inside the lock
 * before the handlers run, so events enqueued during a handler start a new batch.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using log4net;

namespace BelveTor.Common.WeakEvents
{
    public class DelayedEventQueue
    {
        public class QueuedEventInfo
        {
            public object Sender { get; private set; }
            public EventArgs Args { get; private set; }
            
            public QueuedEventInfo(object sender, EventArgs args)
            {
                Sender = sender;
                Args = args;
            }
        }

        public class EventsPurgedArgs : EventArgs
        {
            private readonly QueuedEventInfo[] _infos;

            public EventsPurgedArgs(IEnumerable<QueuedEventInfo> infos)
            {
                _infos = infos.ToArray();
            }

            public QueuedEventInfo[] Infos
            {
                get { return _infos; }
            }
        }

        public event EventHandler DeQueued;
        private readonly object _lock = new object();
        private readonly List<QueuedEventInfo> _infoList = new List<QueuedEventInfo>();
        private readonly log4net.ILog _log;
        private readonly Guid _guidId = Guid.NewGuid();
        private bool _isQueued;
        private Timer _timer;
        private readonly TimeSpan _delayTime;

        public DelayedEventQueue(string name, TimeSpan delayTime)
        {
            _delayTime = delayTime;
            _log = LogManager.GetLogger(string.Format("XS26.Common.WeakEvents.DelayedEventQueue.{0}", name));
        }

        public void Enqueue(object sender, EventArgs args)
        {
            lock (_lock)
            {
                if (_log.IsDebugEnabled)
                    _log.DebugFormat("Enqueue");

                // Only the change from empty starts a timer. Later events join the same batch, so
                // the delay counts from the first event, not the last.
                var startTimer = _infoList.Count == 0;
                _infoList.Add(new QueuedEventInfo(sender, args));

                if (startTimer)
                {
                    if (_log.IsDebugEnabled)
                        _log.DebugFormat("QueueUserWorkItem");
                    // A period of -1 makes the timer fire once. The instance is passed as state to
                    // the static callback.
                    _timer = new Timer(ThreadProc, this, (long)_delayTime.TotalMilliseconds, -1);
                }
            }
        }

        public bool HasQueuedItems
        {
            get
            {
                lock (_lock)
                    return _infoList.Count > 0;
            }
        }

        static void ThreadProc(Object stateInfo)
        {
            ((DelayedEventQueue) stateInfo).Dequeue();
        }

        private void Dequeue()
        {
            EventsPurgedArgs args;
            lock (_lock)
            {
                if (_log.IsDebugEnabled)
                    _log.DebugFormat("Dequeue({0} items)", _infoList.Count);

                // The fired one-shot timer is disposed here; Enqueue creates a new one for the
                // next batch.
                _timer.Dispose();
                // Copies the list into an array, so clearing the list below leaves what the
                // handlers receive unchanged.
                args = new EventsPurgedArgs(_infoList);
                _infoList.Clear();
            }
            var handler = DeQueued;
            if (handler != null)
                handler(this, args);
        }
    }
}
