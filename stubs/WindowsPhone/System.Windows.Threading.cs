// Stands in for the Windows Phone Silverlight runtime (System.Windows.Threading): the one UI
// queue and its timer. Not the phone's own implementation.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace System.Windows.Threading
{
    public class Dispatcher
    {
        private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        /// <summary>
        /// Queues the action for the UI thread; from any thread.
        /// </summary>
        public void BeginInvoke(Action a)
        {
            this._queue.Add(a);
        }

        /// <summary>
        /// Runs the queued actions on this thread until Stop.
        /// </summary>
        internal void Run()
        {
            for (Action a = this._queue.Take(); a != null; a = this._queue.Take())
            {
                a();
            }
        }

        internal void Stop()
        {
            this._queue.Add(null);
        }
    }

    public class DispatcherTimer
    {
        private readonly Dispatcher _dispatcher = Deployment.Current.Dispatcher;

        private Timer _timer;

        public event EventHandler Tick;

        public TimeSpan Interval { get; set; }

        /// <summary>
        /// Raises Tick on the UI queue every Interval until Stop.
        /// </summary>
        public void Start()
        {
            Timer timer = null;
            timer = new Timer(state => this._dispatcher.BeginInvoke(() =>
                {
                    if (this._timer == timer && this.Tick != null)
                    {
                        this.Tick(this, EventArgs.Empty);
                    }
                }));
            this._timer = timer;
            timer.Change(this.Interval, this.Interval);
        }

        public void Stop()
        {
            if (this._timer != null)
            {
                this._timer.Dispose();
            }
            this._timer = null;
        }
    }
}
