// Part of the host stand-in: the app's one main thread, running the work posted to its queue in order.
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Rabbit2.Host
{
    internal static class MainThread
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static Thread thread;

        public static bool IsCurrent => Thread.CurrentThread == thread;

        public static void Start()
        {
            thread = new Thread(Run) { Name = "Main", IsBackground = true };
            thread.Start();
        }

        public static void Post(Action action)
        {
            queue.Add(action);
        }

        static void Run()
        {
            // As on the phone, an await on the main thread continues on the main thread.
            SynchronizationContext.SetSynchronizationContext(new MainThreadContext());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                action();
            }
        }

        class MainThreadContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state)
            {
                queue.Add(() => d(state));
            }
        }
    }
}
