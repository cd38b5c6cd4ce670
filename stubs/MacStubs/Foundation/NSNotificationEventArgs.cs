// Stands in for Xamarin.Mac Foundation.NSNotificationEventArgs, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public class NSNotificationEventArgs : EventArgs
    {
        public NSNotificationEventArgs(NSNotification notification) { Notification = notification; }
        public NSNotification Notification { get; }
    }
}
