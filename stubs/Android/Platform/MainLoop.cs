// Stand-in for Android's main looper: one thread runs posted work and timers; it is the SynchronizationContext the app's awaits return to.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;

namespace Xamarin.Forms.Platform.Android
{
    public sealed class MainLoop : SynchronizationContext
    {
        class Timer
        {
            public long Due;
            public long Interval;
            public Func<bool> Callback;
        }

        readonly object gate = new object();
        readonly Queue<(SendOrPostCallback, object)> queue = new Queue<(SendOrPostCallback, object)>();
        readonly List<Timer> timers = new List<Timer>();
        readonly Stopwatch clock = Stopwatch.StartNew();

        /// <summary>Called with what a work item threw.</summary>
        public Action<Exception> OnError;

        /// <summary>Called after each work item.</summary>
        public Action AfterItem;

        public MainLoop(Thread thread) { Thread = thread; }

        /// <summary>The thread that runs the loop: whichever thread pumps it now.</summary>
        public Thread Thread { get; set; }

        public bool IsInvokeRequired => Thread.CurrentThread != Thread;

        long Now => clock.ElapsedMilliseconds;

        public override SynchronizationContext CreateCopy() => this;

        public override void Post(SendOrPostCallback d, object state)
        {
            lock (gate)
            {
                queue.Enqueue((d, state));
                Monitor.PulseAll(gate);
            }
        }

        public override void Send(SendOrPostCallback d, object state)
        {
            if (!IsInvokeRequired)
            {
                d(state);
                return;
            }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                Post(_ =>
                {
                    try { d(state); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                }, null);
                done.Wait();
                if (error != null) throw error;
            }
        }

        public void AddTimer(TimeSpan interval, Func<bool> callback)
        {
            long ms = Math.Max(0, (long)interval.TotalMilliseconds);
            lock (gate)
            {
                timers.Add(new Timer { Due = Now + ms, Interval = ms, Callback = callback });
                Monitor.PulseAll(gate);
            }
        }

        // Runs one posted item, else one due timer. Returns 0 if nothing was ready, 1 for a post, 2 for a timer.
        int RunOne()
        {
            SendOrPostCallback work = null;
            object state = null;
            Timer timer = null;
            lock (gate)
            {
                if (queue.Count > 0)
                {
                    (work, state) = queue.Dequeue();
                }
                else
                {
                    long now = Now;
                    foreach (var t in timers)
                        if (t.Due <= now && (timer == null || t.Due < timer.Due))
                            timer = t;
                    if (timer == null)
                        return 0;
                    timers.Remove(timer);
                }
            }
            var saved = Current;
            SetSynchronizationContext(this);
            try
            {
                if (work != null)
                {
                    work(state);
                }
                else if (timer.Callback())
                {
                    timer.Due = Now + timer.Interval;
                    lock (gate) timers.Add(timer);
                }
            }
            catch (Exception e)
            {
                OnError?.Invoke(e);
            }
            finally
            {
                SetSynchronizationContext(saved);
            }
            AfterItem?.Invoke();
            return work != null ? 1 : 2;
        }

        // Waits until something may be ready or the deadline (loop clock ms) passes.
        void WaitUntil(long deadline)
        {
            lock (gate)
            {
                if (queue.Count > 0) return;
                long wake = deadline;
                foreach (var t in timers)
                    wake = Math.Min(wake, t.Due);
                long wait = wake - Now;
                if (wait > 0)
                    Monitor.Wait(gate, (int)Math.Min(wait, int.MaxValue));
            }
        }

        /// <summary>Runs posts and timers for ms milliseconds of real time.</summary>
        public void PumpFor(int ms)
        {
            long end = Now + ms;
            while (Now < end)
            {
                if (RunOne() == 0)
                    WaitUntil(end);
            }
        }

        /// <summary>
        /// Runs what is ready, then goes on until no work has been posted for quietMs (timers that come due
        /// meanwhile run too), at most maxMs in all.
        /// </summary>
        public void Settle(int quietMs = 30, int maxMs = 3000)
        {
            long start = Now, quietSince = Now;
            while (true)
            {
                int ran = RunOne();
                if (ran == 1) quietSince = Now;
                long now = Now;
                if (now - start >= maxMs)
                    return;
                if (ran != 0) continue;
                if (now - quietSince >= quietMs)
                    return;
                WaitUntil(Math.Min(quietSince + quietMs, start + maxMs));
            }
        }
    }
}
