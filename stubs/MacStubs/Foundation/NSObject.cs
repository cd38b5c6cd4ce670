// Stands in for Xamarin.Mac Foundation.NSObject, Foundation (macOS base framework): a managed object with a made-up handle; main-thread calls go to the queue NSApplication.Run drains.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ObjCRuntime;

namespace Foundation
{
    public class NSObject : IDisposable, INativeObject, IEquatable<NSObject>
    {
        static long _lastHandle;
        static readonly System.Collections.Concurrent.ConcurrentDictionary<IntPtr, WeakReference<NSObject>> Objects = new System.Collections.Concurrent.ConcurrentDictionary<IntPtr, WeakReference<NSObject>>();
        NativeHandle _handle;
        public NSObject() { _handle = NewHandle(this); }
        protected NSObject(NSObjectFlag x) : this() { }
        protected internal NSObject(NativeHandle handle) : this() { }
        protected NSObject(NativeHandle handle, bool alloced) : this() { }
        public NSObject(NSCoder coder) : this() { }
        static NativeHandle NewHandle(NSObject obj)
        {
            var handle = new IntPtr(Interlocked.Increment(ref _lastHandle) * 16);
            Objects[handle] = new WeakReference<NSObject>(obj);
            return handle;
        }
        internal static NSObject Lookup(IntPtr handle) => handle != IntPtr.Zero && Objects.TryGetValue(handle, out var weak) && weak.TryGetTarget(out var obj) ? obj : null;
        public virtual NativeHandle Handle { get => _handle; set => _handle = value; }
        public virtual NativeHandle ClassHandle => _handle;
        public virtual string Description => ToString();
        public virtual string DebugDescription => ToString();
        public bool IsDirectBinding => true;
        public virtual Class Class => new Class(GetType());
        public void Dispose() { Dispose(true); GC.SuppressFinalize(this); }
        protected virtual void Dispose(bool disposing)
        {
            if (_handle != NativeHandle.Zero) { Objects.TryRemove(_handle, out _); _handle = NativeHandle.Zero; }
        }
        public virtual void AwakeFromNib() { }
        public void InvokeOnMainThread(Action action) => MainThreadQueue.Invoke(action);
        public void BeginInvokeOnMainThread(Action action) => MainThreadQueue.Post(action);
        public void InvokeOnMainThread(Selector sel, NSObject obj) => MainThreadQueue.Invoke(() => sel.TryInvoke(this, obj));
        public void BeginInvokeOnMainThread(Selector sel, NSObject obj) => MainThreadQueue.Post(() => sel.TryInvoke(this, obj));
        public virtual NSObject PerformSelector(Selector sel) { var m = GetType().GetProperty(sel.Name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.IgnoreCase); return FromObject(m?.GetValue(this)); }
        public virtual void PerformSelector(Selector sel, NSObject obj, double delay) => new Timer(_ => MainThreadQueue.Post(() => sel.TryInvoke(this, obj)), null, TimeSpan.FromSeconds(delay), Timeout.InfiniteTimeSpan);
        public virtual bool RespondsToSelector(Selector sel) => sel != null && GetType().GetMethods().Any(m => ((ExportAttribute)Attribute.GetCustomAttribute(m, typeof(ExportAttribute)))?.Selector == sel.Name);
        public virtual NSObject ValueForKey(NSString key) => FromObject(GetType().GetProperty(key.ToString(), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.IgnoreCase)?.GetValue(this));
        public virtual void SetValueForKey(NSObject value, NSString key) => GetType().GetProperty(key.ToString(), System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.IgnoreCase)?.SetValue(this, value);
        public static NSObject FromObject(object obj)
        {
            switch (obj)
            {
                case null: return null;
                case NSObject nsObject: return nsObject;
                case string text: return new NSString(text);
                case bool value: return NSNumber.FromBoolean(value);
                case DateTime value: return (NSDate)value;
                case IConvertible value when !(obj is char): return new NSNumber(Convert.ToDouble(value, System.Globalization.CultureInfo.InvariantCulture), value.GetTypeCode());
                default: return new NSString(obj.ToString());
            }
        }
        public virtual bool IsEqual(NSObject anObject) => Equals(anObject);
        public virtual bool Equals(NSObject obj) => base.Equals(obj);
        public override bool Equals(object obj) => obj is NSObject other && Equals(other);
        public override int GetHashCode() => base.GetHashCode();
        /// <summary>Key-value observing: the observer is called when DidChangeValue names its key.</summary>
        readonly List<(string Key, Action<NSObservedChange> Handler)> _observers = new List<(string, Action<NSObservedChange>)>();
        public IDisposable AddObserver(string key, NSKeyValueObservingOptions options, Action<NSObservedChange> observer)
        {
            var entry = (key, observer);
            lock (_observers) _observers.Add(entry);
            if (options.HasFlag(NSKeyValueObservingOptions.Initial)) observer(new NSObservedChange(key, NSKeyValueChange.Setting));
            return new Subscription(() => { lock (_observers) _observers.Remove(entry); });
        }
        public IDisposable AddObserver(NSString key, NSKeyValueObservingOptions options, Action<NSObservedChange> observer) => AddObserver(key.ToString(), options, observer);
        public virtual void WillChangeValue(string forKey) { }
        public virtual void DidChangeValue(string forKey)
        {
            (string Key, Action<NSObservedChange> Handler)[] observers;
            lock (_observers) observers = _observers.Where(o => o.Key == forKey).ToArray();
            foreach (var o in observers) o.Handler(new NSObservedChange(forKey, NSKeyValueChange.Setting));
        }
        sealed class Subscription : IDisposable
        {
            Action _dispose;
            public Subscription(Action dispose) { _dispose = dispose; }
            public void Dispose() { _dispose?.Invoke(); _dispose = null; }
        }
    }
}
