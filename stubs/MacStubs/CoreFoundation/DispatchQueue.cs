// Stands in for Xamarin.Mac CoreFoundation.DispatchQueue, CoreFoundation (macOS): MainQueue posts to the main-thread loop; other queues run on the thread pool.
using System;
using System.Threading;
using System.Threading.Tasks;
using Foundation;

namespace CoreFoundation
{
    public class DispatchQueue
    {
        readonly bool _main;
        DispatchQueue(string label, bool main) { Label = label; _main = main; }
        public DispatchQueue(string label) : this(label, false) { }
        public DispatchQueue(string label, bool concurrent, bool unused = false) : this(label, false) { }
        public static DispatchQueue MainQueue { get; } = new DispatchQueue("com.apple.main-thread", true);
        public static DispatchQueue DefaultGlobalQueue { get; } = new DispatchQueue("com.apple.root.default-qos", false);
        public static DispatchQueue GetGlobalQueue(DispatchQueuePriority priority) => DefaultGlobalQueue;
        public string Label { get; }
        public void DispatchAsync(Action action) { if (_main) MainThreadQueue.Post(action); else System.Threading.Tasks.Task.Run(action); }
        public void DispatchSync(Action action) { if (_main) MainThreadQueue.Invoke(action); else action(); }
        public void DispatchAfter(DispatchTime when, Action action) => new Timer(_ => DispatchAsync(action), null, when.Delay, Timeout.InfiniteTimeSpan);
        public static string CurrentQueueLabel => MainThreadQueue.IsMainThread ? MainQueue.Label : DefaultGlobalQueue.Label;
    }
}
