// Stands in for Xamarin.Mac Foundation.NSNotificationCenter, Foundation (macOS base framework): observers are called on the posting thread, as Cocoa does.
using System;
using System.Collections.Generic;
using System.Linq;
using ObjCRuntime;

namespace Foundation
{
    public class NSNotificationCenter : NSObject
    {
        readonly List<Observer> _observers = new List<Observer>();
        public static NSNotificationCenter DefaultCenter { get; } = new NSNotificationCenter();
        sealed class Observer : NSObject
        {
            public string Name;
            public NSObject Sender;
            public Action<NSNotification> Handler;
            public NSObject Target;
        }
        public NSObject AddObserver(NSString aName, Action<NSNotification> notify, NSObject fromObject) => Add(new Observer { Name = aName, Handler = notify, Sender = fromObject });
        public NSObject AddObserver(NSString aName, Action<NSNotification> notify) => AddObserver(aName, notify, null);
        public NSObject AddObserver(string aName, Action<NSNotification> notify, NSObject fromObject = null) => Add(new Observer { Name = aName, Handler = notify, Sender = fromObject });
        public void AddObserver(NSObject observer, Selector aSelector, NSString aName, NSObject anObject) => Add(new Observer { Name = aName, Target = observer, Sender = anObject, Handler = n => aSelector.TryInvoke(observer, n) });
        public NSObject ObserveNotification(string name, Action<NSNotification> notify) => AddObserver(name, notify);
        Observer Add(Observer observer) { lock (_observers) _observers.Add(observer); return observer; }
        public void RemoveObserver(NSObject observer) { lock (_observers) _observers.RemoveAll(o => o == observer || o.Target == observer); }
        public void RemoveObserver(NSObject observer, NSString aName, NSObject anObject) { lock (_observers) _observers.RemoveAll(o => (o == observer || o.Target == observer) && (aName == null || o.Name == aName) && (anObject == null || o.Sender == anObject)); }
        public void RemoveObservers(IEnumerable<NSObject> keys) { foreach (var key in keys) RemoveObserver(key); }
        public void PostNotification(NSNotification notification)
        {
            Observer[] observers;
            lock (_observers) observers = _observers.Where(o => (o.Name == null || o.Name == notification.Name) && (o.Sender == null || o.Sender == notification.Object)).ToArray();
            foreach (var o in observers) o.Handler(notification);
        }
        public void PostNotificationName(string aName, NSObject anObject) => PostNotification(NSNotification.FromName(aName, anObject));
        public void PostNotificationName(string aName, NSObject anObject, NSDictionary aUserInfo) => PostNotification(NSNotification.FromName(aName, anObject, aUserInfo));
    }
}
