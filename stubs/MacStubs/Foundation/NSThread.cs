// Stands in for Xamarin.Mac Foundation.NSThread, Foundation (macOS base framework).
using System;
using System.Threading;
using AppKit;

namespace Foundation
{
    public class NSThread : NSObject
    {
        static readonly ThreadLocal<NSThread> CurrentThread = new ThreadLocal<NSThread>(() => new NSThread(Thread.CurrentThread));
        static NSThread _main;
        readonly Thread _thread;
        NSThread(Thread thread) { _thread = thread; }
        public static bool IsMain => MainThreadQueue.IsMainThread;
        public bool IsMainThread => MainThreadQueue.HasMainThread ? _main == this : _thread == Thread.CurrentThread;
        public static NSThread Current => CurrentThread.Value;
        /// <summary>The thread that called NSApplication.Init; before that, the calling thread.</summary>
        public static NSThread MainThread => MainThreadQueue.HasMainThread ? _main : Current;
        internal static void SetMain() => _main = Current;
        public string Name { get => _thread.Name; set { } }
        public static void SleepFor(double seconds) => Thread.Sleep(TimeSpan.FromSeconds(seconds));

    }
}
