// Stands in for Xamarin.Mac Foundation.NSDistributedNotificationCenter, Foundation (macOS base framework): there are no other processes to hear it, so it acts within this one.
using System;

namespace Foundation
{
    public class NSDistributedNotificationCenter : NSNotificationCenter
    {
        public static new NSDistributedNotificationCenter DefaultCenter { get; } = new NSDistributedNotificationCenter();
        public static NSDistributedNotificationCenter GetDefaultCenter() => DefaultCenter;
        public void PostNotificationName(string aName, string anObject, NSDictionary userInfo, bool deliverImmediately) => PostNotification(NSNotification.FromName(aName, anObject == null ? null : new NSString(anObject), userInfo));
        public void PostNotificationName(string aName, string anObject, NSDictionary userInfo) => PostNotificationName(aName, anObject, userInfo, false);
    }
}
