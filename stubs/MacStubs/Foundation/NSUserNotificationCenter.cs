// Stands in for Xamarin.Mac Foundation.NSUserNotificationCenter, Foundation (macOS base framework): keeps the delivered notifications; the delegate decides whether each is presented.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Foundation
{
    public class NSUserNotificationCenter : NSObject
    {
        readonly List<NSUserNotification> _delivered = new List<NSUserNotification>();
        public static NSUserNotificationCenter DefaultUserNotificationCenter { get; } = new NSUserNotificationCenter();
        public INSUserNotificationCenterDelegate Delegate { get; set; }
        public NSUserNotification[] DeliveredNotifications { get { lock (_delivered) return _delivered.ToArray(); } }
        public void DeliverNotification(NSUserNotification notification)
        {
            notification.ActualDeliveryDate = NSDate.Now;
            lock (_delivered) { _delivered.RemoveAll(n => n.Identifier != null && n.Identifier == notification.Identifier); _delivered.Add(notification); }
            var d = Delegate as NSUserNotificationCenterDelegate;
            d?.DidDeliverNotification(this, notification);
            notification.Presented = d?.ShouldPresentNotification(this, notification) ?? false;
        }
        public void ScheduleNotification(NSUserNotification notification) => DeliverNotification(notification);
        public void RemoveDeliveredNotification(NSUserNotification notification) { lock (_delivered) _delivered.Remove(notification); }
        public void RemoveAllDeliveredNotifications() { lock (_delivered) _delivered.Clear(); }
        /// <summary>What a click on the notification does: tells the delegate.</summary>
        public void Activate(NSUserNotification notification, NSUserNotificationActivationType type = NSUserNotificationActivationType.ContentsClicked) { notification.ActivationType = type; (Delegate as NSUserNotificationCenterDelegate)?.DidActivateNotification(this, notification); }
    }
}
