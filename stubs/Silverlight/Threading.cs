// Stand-in for the Silverlight 4 plug-in runtime: the UI thread's dispatcher (System.Windows.Threading). It is a
// real single-thread queue with timers; the host side pumps it on the thread that started the application.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;

namespace System.Windows.Threading
{
    /// <summary>
    /// Work that the dispatcher runs at a time on its clock.
    /// </summary>
    internal sealed class DispatcherItem
    {
        public DateTime Due;
        public Action Action;
        public bool KeepsBusy;
    }

    public sealed class Dispatcher
    {
        [ThreadStatic]
        private static Dispatcher current;

        private readonly Thread thread = Thread.CurrentThread;
        private readonly object gate = new object();
        private readonly Queue<Action> queue = new Queue<Action>();
        private readonly List<DispatcherItem> scheduled = new List<DispatcherItem>();
        private TimeSpan skipped;
        private int operations;

        private Dispatcher()
        {
        }

        /// <summary>
        /// The dispatcher of the calling thread, made on first use.
        /// </summary>
        public static Dispatcher CurrentDispatcher
        {
            get { return current ?? (current = new Dispatcher()); }
        }

        /// <summary>
        /// Host side: true when no work is queued or due, no asynchronous operation that will post back is
        /// outstanding and no storyboard runs. Timers that are not yet due do not count.
        /// </summary>
        public bool IsIdle
        {
            get
            {
                lock (gate)
                {
                    return queue.Count == 0 && operations == 0 && !scheduled.Any(s => s.KeepsBusy || s.Due <= Now);
                }
            }
        }

        internal DateTime Now
        {
            get { return DateTime.UtcNow + skipped; }
        }

        public bool CheckAccess()
        {
            return Thread.CurrentThread == thread;
        }

        public void BeginInvoke(Action a)
        {
            lock (gate)
            {
                queue.Enqueue(a);
                Monitor.PulseAll(gate);
            }
        }

        public void BeginInvoke(Delegate d, params object[] args)
        {
            BeginInvoke(() => d.DynamicInvoke(args));
        }

        /// <summary>
        /// Host side: moves the dispatcher's clock forward, so that timers and storyboards come due without the
        /// wait.
        /// </summary>
        public void AdvanceClock(TimeSpan by)
        {
            lock (gate)
            {
                skipped += by;
                Monitor.PulseAll(gate);
            }
        }

        /// <summary>
        /// Host side: runs queued work and due timers on the calling thread until done gives true; false when the
        /// time-out passes first. Work that throws goes to Application.UnhandledException, and is thrown on here
        /// when no handler marks it handled.
        /// </summary>
        public bool RunUntil(Func<bool> done, TimeSpan timeout)
        {
            DateTime end = DateTime.UtcNow + timeout;
            while (!done())
            {
                Action next = null;
                lock (gate)
                {
                    DispatcherItem due = scheduled.OrderBy(s => s.Due).FirstOrDefault();
                    if (queue.Count > 0)
                    {
                        next = queue.Dequeue();
                    }
                    else if (due != null && due.Due <= Now)
                    {
                        scheduled.Remove(due);
                        next = due.Action;
                    }
                    else
                    {
                        TimeSpan wait = end - DateTime.UtcNow;
                        if (wait <= TimeSpan.Zero)
                        {
                            return false;
                        }

                        // Short waits, so that a done condition that another thread satisfies is seen soon.
                        wait = TimeSpan.FromMilliseconds(Math.Min(wait.TotalMilliseconds, 15));
                        if (due != null && due.Due - Now < wait)
                        {
                            wait = due.Due - Now;
                        }

                        Monitor.Wait(gate, wait);
                        continue;
                    }
                }

                try
                {
                    next();
                }
                catch (Exception ex)
                {
                    Exception inner = ex is System.Reflection.TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                    if (!Application.ReportUnhandled(inner))
                    {
                        ExceptionDispatchInfo.Capture(inner).Throw();
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Host side: runs the dispatcher until it is idle (see IsIdle); false when the time-out passes first.
        /// </summary>
        public bool RunUntilIdle(TimeSpan timeout)
        {
            return RunUntil(() => IsIdle, timeout);
        }

        internal static Dispatcher StartNew()
        {
            current = new Dispatcher();
            return current;
        }

        internal DispatcherItem Schedule(TimeSpan delay, Action action, bool keepsBusy)
        {
            var item = new DispatcherItem { Due = Now + delay, Action = action, KeepsBusy = keepsBusy };
            lock (gate)
            {
                scheduled.Add(item);
                Monitor.PulseAll(gate);
            }

            return item;
        }

        internal void Cancel(DispatcherItem item)
        {
            lock (gate)
            {
                scheduled.Remove(item);
            }
        }

        internal void ChangeOperations(int by)
        {
            lock (gate)
            {
                operations += by;
                Monitor.PulseAll(gate);
            }
        }
    }

    /// <summary>
    /// Ticks on its dispatcher every Interval while started.
    /// </summary>
    public class DispatcherTimer
    {
        private readonly Dispatcher dispatcher = Dispatcher.CurrentDispatcher;
        private DispatcherItem pending;

        public event EventHandler Tick;

        public TimeSpan Interval { get; set; }

        public bool IsEnabled
        {
            get { return pending != null; }
        }

        public void Start()
        {
            Stop();
            pending = dispatcher.Schedule(Interval, OnTick, false);
        }

        public void Stop()
        {
            if (pending != null)
            {
                dispatcher.Cancel(pending);
                pending = null;
            }
        }

        private void OnTick()
        {
            pending = dispatcher.Schedule(Interval, OnTick, false);
            if (Tick != null)
            {
                Tick(this, EventArgs.Empty);
            }
        }
    }

    /// <summary>
    /// The UI thread's synchronization context: asynchronous operations started there (WebClient's) complete
    /// on the dispatcher, and count as pending work until they have posted back.
    /// </summary>
    public sealed class DispatcherSynchronizationContext : SynchronizationContext
    {
        private readonly Dispatcher dispatcher;

        public DispatcherSynchronizationContext(Dispatcher dispatcher)
        {
            this.dispatcher = dispatcher;
        }

        public override void Post(SendOrPostCallback d, object state)
        {
            dispatcher.BeginInvoke(() => d(state));
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (dispatcher.CheckAccess())
            {
                d(state);
                return;
            }

            using (var done = new ManualResetEventSlim())
            {
                dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        d(state);
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
        }

        public override void OperationStarted()
        {
            dispatcher.ChangeOperations(1);
        }

        public override void OperationCompleted()
        {
            dispatcher.ChangeOperations(-1);
        }

        public override SynchronizationContext CreateCopy()
        {
            return this;
        }
    }
}
