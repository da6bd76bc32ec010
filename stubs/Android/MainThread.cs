// Stand-in for the phone's main (UI) thread: one thread running posted work in order, with a
// synchronization context, so awaits in UI code come back to it as on Android.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Threading;

namespace Android
{
    public static class MainThread
    {
        static readonly BlockingCollection<Action> queue = new BlockingCollection<Action>();
        static readonly Thread thread;
        static int pending;
        static int httpInFlight;
        static long lastWork = Environment.TickCount64;
        static int poolWork;
        /// <summary>
        /// True on the main thread: it flows with the work the main thread starts (the app's
        /// Task.Run, its continuations, timers), so poolWork counts the other threads running it.
        /// </summary>
        static readonly AsyncLocal<bool> fromMain = new AsyncLocal<bool>(e =>
        {
            if (e.ThreadContextChanged && !IsMainThread)
                Interlocked.Add(ref poolWork, e.CurrentValue ? 1 : -1);
        });

        static MainThread()
        {
            thread = new Thread(Loop) { IsBackground = true, Name = "main" };
            thread.Start();
            new HttpWatcher();
        }

        public static bool IsMainThread => Thread.CurrentThread == thread;

        public static void Post(Action action)
        {
            Interlocked.Increment(ref pending);
            queue.Add(action);
        }

        /// <summary>Runs the action on the main thread and waits for it (runs it at once when already there).</summary>
        public static T Invoke<T>(Func<T> func)
        {
            if (IsMainThread)
                return func();
            T result = default;
            Exception error = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { result = func(); }
                    catch (Exception e) { error = e; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (error != null)
                throw new InvalidOperationException(error.Message, error);
            return result;
        }

        public static void Invoke(Action action) => Invoke(() => { action(); return 0; });

        /// <summary>
        /// Waits until the main thread has nothing to do, no work it started runs or waits on the
        /// thread pool, no HTTP request is in flight, no service is in the foreground and nothing has
        /// run for a short quiet period; gives up after the timeout.
        /// </summary>
        public static bool WaitIdle(int timeoutMs = 20000, int quietMs = 150)
        {
            var start = Environment.TickCount64;
            while (Environment.TickCount64 - start < timeoutMs)
            {
                // Work on the thread pool (the app's Task.Run), queued or running, restarts the quiet period.
                if (ThreadPool.PendingWorkItemCount > 0 || Volatile.Read(ref poolWork) > 0)
                    Interlocked.Exchange(ref lastWork, Environment.TickCount64);
                if (Volatile.Read(ref pending) == 0 && Volatile.Read(ref httpInFlight) == 0 && Android.App.Service.Foreground.IsEmpty
                    && Environment.TickCount64 - Interlocked.Read(ref lastWork) > quietMs)
                    return true;
                Thread.Sleep(10);
            }
            return false;
        }

        static void Loop()
        {
            SynchronizationContext.SetSynchronizationContext(new MainContext());
            fromMain.Value = true;
            foreach (var action in queue.GetConsumingEnumerable())
            {
                try { action(); }
                catch (Exception e) { Phone.Print("(unhandled exception on the main thread: " + e + ")"); }
                finally
                {
                    Interlocked.Exchange(ref lastWork, Environment.TickCount64);
                    Interlocked.Decrement(ref pending);
                }
            }
        }

        class MainContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback d, object state) => MainThread.Post(() => d(state));
            public override void Send(SendOrPostCallback d, object state) => MainThread.Invoke(() => d(state));
            public override SynchronizationContext CreateCopy() => this;
        }

        /// <summary>
        /// Counts the HTTP requests in flight, from the runtime's own telemetry: a request ends
        /// once its answer is read (RequestStop), not when its headers are in.
        /// </summary>
        class HttpWatcher : System.Diagnostics.Tracing.EventListener
        {
            protected override void OnEventSourceCreated(System.Diagnostics.Tracing.EventSource source)
            {
                if (source.Name == "System.Net.Http")
                    EnableEvents(source, System.Diagnostics.Tracing.EventLevel.Informational);
            }
            protected override void OnEventWritten(System.Diagnostics.Tracing.EventWrittenEventArgs e)
            {
                Interlocked.Exchange(ref lastWork, Environment.TickCount64);
                if (e.EventName == "RequestStart") Interlocked.Increment(ref httpInFlight);
                else if (e.EventName == "RequestStop") Interlocked.Decrement(ref httpInFlight);
            }
        }
    }
}
