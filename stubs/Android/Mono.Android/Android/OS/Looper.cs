// Stand-in for Android.OS.Looper: the main (UI) thread's message queue. The host prepares it on its own
// thread and runs what is posted; with no main looper prepared, posted work runs at once.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.OS
{
    public sealed class Looper : Java.Lang.Object
    {
        readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();

        Looper(Thread thread)
        {
            Thread = thread;
        }

        public static Looper MainLooper { get; private set; }

        public Thread Thread { get; }

        public bool IsCurrentThread => Thread.CurrentThread == Thread;

        /// <summary>Makes the calling thread the main thread, with a SynchronizationContext that posts to it.</summary>
        public static void PrepareMainLooper()
        {
            MainLooper = new Looper(Thread.CurrentThread);
            SynchronizationContext.SetSynchronizationContext(new MainContext(MainLooper));
        }

        public static Looper MyLooper() => MainLooper != null && MainLooper.IsCurrentThread ? MainLooper : null;

        public void Post(Action action) => _queue.Add(action);

        /// <summary>Runs the work posted so far, then returns how many items ran.</summary>
        public int RunPending()
        {
            var count = 0;
            while (_queue.TryTake(out var action))
            {
                Run(action);
                count++;
            }
            return count;
        }

        /// <summary>Runs posted work as it comes until the time is up.</summary>
        public void RunFor(TimeSpan time)
        {
            var end = DateTime.UtcNow + time;
            while (true)
            {
                var left = end - DateTime.UtcNow;
                if (left <= TimeSpan.Zero)
                    break;
                if (_queue.TryTake(out var action, left))
                    Run(action);
            }
            RunPending();
        }

        static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (System.Exception e)
            {
                // An uncaught exception on the main thread ends an Android app; the host shows it.
                Android.StandIn.Phone.Crash(e);
            }
        }

        /// <summary>Runs action on the main thread: at once when already there or when no main looper exists.</summary>
        internal static void PostToMain(Action action)
        {
            var main = MainLooper;
            if (main == null)
                action();
            else
                main.Post(action);
        }

        sealed class MainContext : SynchronizationContext
        {
            readonly Looper _looper;

            public MainContext(Looper looper)
            {
                _looper = looper;
            }

            public override void Post(SendOrPostCallback d, object state) => _looper.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state)
            {
                if (_looper.IsCurrentThread)
                {
                    d(state);
                    return;
                }
                using (var done = new ManualResetEventSlim())
                {
                    _looper.Post(() =>
                    {
                        try { d(state); }
                        finally { done.Set(); }
                    });
                    done.Wait();
                }
            }

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
