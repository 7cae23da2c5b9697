// Stand-in for the Android main thread: ONE thread that runs posted work in order, with a
// SynchronizationContext so that awaits made on it resume on it (as on Android).
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace Android.StandIn
{
    // A device request the screen can't honour (no such view, item, dialog...): thrown to the caller
    // of the host's control methods, not counted as an app crash.
    internal sealed class Refused : Exception
    {
        internal Refused(string message) : base(message) { }
    }

    internal static class Ui
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly Thread thread;
        static int pending;      // posted and not yet finished
        static int asyncVoids;   // async void methods started on the UI thread and not yet finished
        static long lastDone = DateTime.UtcNow.Ticks;

        static Ui()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
        }

        internal static bool IsUiThread => Thread.CurrentThread == thread;

        // Nothing queued, running or awaiting on the UI thread.
        internal static bool Idle => Volatile.Read(ref pending) == 0 && Volatile.Read(ref asyncVoids) == 0;

        internal static TimeSpan SinceLastWork => TimeSpan.FromTicks(DateTime.UtcNow.Ticks - Interlocked.Read(ref lastDone));

        internal static void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        // Runs on the UI thread and waits for it (inline when already there). Exceptions count as unhandled.
        internal static void Run(Action action)
        {
            if (IsUiThread)
            {
                Guard(action);
                return;
            }
            using var done = new ManualResetEventSlim();
            Refused refused = null;
            Post(() => { try { Guard(action); } catch (Refused e) { refused = e; } finally { done.Set(); } });
            done.Wait();
            if (refused != null)
                throw new Refused(refused.Message);
        }

        internal static T Get<T>(Func<T> func)
        {
            T result = default;
            Run(() => result = func());
            return result;
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new Context());
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { Guard(action); } catch (Refused e) { Host.Print("(" + e.Message + ")"); }
                Interlocked.Exchange(ref lastDone, DateTime.UtcNow.Ticks);
                Interlocked.Decrement(ref pending);
            }
        }

        static void Guard(Action action)
        {
            try
            {
                action();
            }
            catch (Refused)
            {
                throw;
            }
            catch (Exception e)
            {
                Host.Unhandled(e);
            }
        }

        sealed class Context : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => Ui.Post(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));

            public override void OperationStarted() => Interlocked.Increment(ref asyncVoids);

            public override void OperationCompleted() => Interlocked.Decrement(ref asyncVoids);

            public override SynchronizationContext CreateCopy() => this;
        }
    }
}
