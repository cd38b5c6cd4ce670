// Stands in for the Cocoa main run loop: the queue of work NSApplication.Run drains on the main thread.
using System;
using System.Threading;
using AppKit;

namespace Foundation
{
    /// <summary>
    /// The main thread is the one that called NSApplication.Init. Posted work waits in the queue
    /// until Run drains it; with no main thread set up (a library use, a test) work runs at once.
    /// </summary>
    internal static class MainThreadQueue
    {
        static readonly System.Collections.Concurrent.BlockingCollection<Action> Queue = new System.Collections.Concurrent.BlockingCollection<Action>();
        static Thread _mainThread;
        static int _depth;

        public static bool HasMainThread => _mainThread != null;
        public static bool IsRunning => Volatile.Read(ref _depth) > 0;
        public static bool IsMainThread => _mainThread == null || Thread.CurrentThread == _mainThread;

        public static void SetMainThread() { _mainThread = Thread.CurrentThread; NSThread.SetMain(); }

        public static void Post(Action action)
        {
            if (action == null) return;
            if (_mainThread == null) { action(); return; }
            Queue.Add(action);
        }

        /// <summary>Wakes a running loop so that it checks its stop condition now.</summary>
        public static void Wake() { if (IsRunning) Queue.Add(() => { }); }

        public static void Invoke(Action action)
        {
            if (action == null) return;
            if (IsMainThread || !IsRunning) { action(); return; }
            using (var done = new ManualResetEventSlim())
            {
                Exception error = null;
                Queue.Add(() => { try { action(); } catch (Exception e) { error = e; } finally { done.Set(); } });
                done.Wait();
                if (error != null) System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(error).Throw();
            }
        }

        /// <summary>Runs posted work on this thread until stop answers true (checked after each item).</summary>
        public static void Run(Func<bool> stop, Action first = null)
        {
            Interlocked.Increment(ref _depth);
            try
            {
                first?.Invoke();
                while (!stop())
                {
                    if (Queue.TryTake(out var action, 100))
                    {
                        action();
                    }
                }
            }
            finally { Interlocked.Decrement(ref _depth); }
        }
    }
}
