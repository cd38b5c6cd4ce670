// Stands in for Xamarin.Mac Foundation.NSUserNotificationCenterDelegate, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public class NSUserNotificationCenterDelegate : NSObject, INSUserNotificationCenterDelegate
    {
        public virtual void DidDeliverNotification(NSUserNotificationCenter center, NSUserNotification notification) { }
        public virtual void DidActivateNotification(NSUserNotificationCenter center, NSUserNotification notification) { }
        public virtual bool ShouldPresentNotification(NSUserNotificationCenter center, NSUserNotification notification) => false;
    }
}
