// The phone stand-in (platform, screen, touch), not a real platform: the phone's one UI thread.
// A SynchronizationContext with a queue; Device.BeginInvokeOnMainThread and the pages' async
// continuations are posted here, and PhoneHost pumps it on the calling thread until the app is
// idle: nothing queued, no HTTP request in flight, no thread-pool work waiting, and a short quiet
// period (the pages wait with Task.Delay(100) here and there).
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.Tracing;
using System.Threading;

namespace MiviFen.Phone
{
    sealed class UiLoop : SynchronizationContext
    {
        struct WorkItem
        {
            public SendOrPostCallback Callback;
            public object State;
            public bool Background;
        }

        readonly object gate = new object();
        readonly Queue<WorkItem> queue = new Queue<WorkItem>();
        readonly AutoResetEvent posted = new AutoResetEvent(false);
        volatile Thread pumpThread;

        // Called with an exception that escaped a work item (an unhandled exception in the app).
        public Action<Exception> OnError;

        // Called on the loop after each work item (page lifecycle, alerts).
        public Action AfterItem;

        // Called on the loop when the queue is empty; returns true when it started new work.
        public Func<bool> WhenEmpty;

        // True on the thread that is pumping the loop right now.
        public bool IsOnLoop => Thread.CurrentThread == pumpThread;

        public override void Post(SendOrPostCallback d, object state) => Enqueue(d, state, false);

        // Work that does not count as the app being busy (animation ticks).
        public void PostBackground(SendOrPostCallback d, object state) => Enqueue(d, state, true);

        void Enqueue(SendOrPostCallback d, object state, bool background)
        {
            lock (gate)
                queue.Enqueue(new WorkItem { Callback = d, State = state, Background = background });
            posted.Set();
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (IsOnLoop)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim(false))
            {
                Post(s =>
                {
                    try { d(s); }
                    finally { done.Set(); }
                }, state);
                done.Wait();
            }
        }

        public override SynchronizationContext CreateCopy() => this;

        // Runs f on this thread as the UI thread, without running the queue (reading the screen).
        public T Borrow<T>(Func<T> f)
        {
            if (IsOnLoop)
                return f();
            var previous = Current;
            SetSynchronizationContext(this);
            pumpThread = Thread.CurrentThread;
            try
            {
                return f();
            }
            finally
            {
                pumpThread = null;
                SetSynchronizationContext(previous);
            }
        }

        // Runs the queue on this thread until the app is idle or the cap is reached. Returns false
        // when the cap was reached while the app was still busy.
        public bool Pump(TimeSpan quiet, TimeSpan cap)
        {
            var previous = Current;
            SetSynchronizationContext(this);
            pumpThread = Thread.CurrentThread;
            try
            {
                var clock = Stopwatch.StartNew();
                var quietSince = TimeSpan.Zero;
                while (true)
                {
                    WorkItem item;
                    bool has;
                    lock (gate)
                        has = queue.TryDequeue(out item);
                    if (has)
                    {
                        try
                        {
                            item.Callback(item.State);
                        }
                        catch (Exception ex)
                        {
                            OnError?.Invoke(ex);
                        }
                        if (!item.Background)
                            quietSince = clock.Elapsed;
                        RunHook(AfterItem);
                        if (clock.Elapsed >= cap)
                            return false;
                        continue;
                    }
                    if (HttpTracker.InFlight > 0 || ThreadPool.PendingWorkItemCount > 0)
                    {
                        quietSince = clock.Elapsed;
                    }
                    else if (WhenEmpty != null && RunHook(WhenEmpty))
                    {
                        quietSince = clock.Elapsed;
                        continue;
                    }
                    else if (clock.Elapsed - quietSince >= quiet)
                    {
                        return true;
                    }
                    if (clock.Elapsed >= cap)
                        return false;
                    posted.WaitOne(10);
                }
            }
            finally
            {
                pumpThread = null;
                SetSynchronizationContext(previous);
            }
        }

        void RunHook(Action hook)
        {
            if (hook == null)
                return;
            try { hook(); }
            catch (Exception ex) { OnError?.Invoke(ex); }
        }

        bool RunHook(Func<bool> hook)
        {
            try { return hook(); }
            catch (Exception ex)
            {
                OnError?.Invoke(ex);
                return false;
            }
        }
    }

    // Counts the HTTP requests in flight in this process (the app makes its own `new HttpClient()`
    // everywhere), from the System.Net.Http event source: RequestStart, and RequestStop once the
    // response is read (or the request failed).
    sealed class HttpTracker : EventListener
    {
        static int inFlight;
        static HttpTracker instance;
        static readonly object gate = new object();

        public static int InFlight => Volatile.Read(ref inFlight);

        public static void EnsureStarted()
        {
            lock (gate)
                instance ??= new HttpTracker();
        }

        protected override void OnEventSourceCreated(EventSource eventSource)
        {
            if (eventSource.Name == "System.Net.Http")
                EnableEvents(eventSource, EventLevel.Informational, EventKeywords.All);
        }

        protected override void OnEventWritten(EventWrittenEventArgs e)
        {
            if (e.EventSource.Name != "System.Net.Http")
                return;
            if (e.EventName == "RequestStart")
                Interlocked.Increment(ref inFlight);
            else if (e.EventName == "RequestStop")
            {
                if (Interlocked.Decrement(ref inFlight) < 0)
                    Interlocked.Exchange(ref inFlight, 0);
            }
        }
    }
}
