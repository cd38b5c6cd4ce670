// Stands in for Xamarin.Mac Foundation.NSNotification, Foundation (macOS base framework).
using System;

namespace Foundation
{
    public class NSNotification : NSObject
    {
        public NSNotification(string name, NSObject obj, NSDictionary userInfo) { Name = name; Object = obj; UserInfo = userInfo; }
        public static NSNotification FromName(string name, NSObject obj = null, NSDictionary userInfo = null) => new NSNotification(name, obj, userInfo);
        public string Name { get; }
        public NSObject Object { get; }
        public NSDictionary UserInfo { get; }
    }
}
