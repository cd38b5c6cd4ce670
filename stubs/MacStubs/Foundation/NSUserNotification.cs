// Stands in for Xamarin.Mac Foundation.NSUserNotification, Foundation (macOS base framework).
using System;
using AppKit;

namespace Foundation
{
    public class NSUserNotification : NSObject
    {
        public static readonly NSString NSUserNotificationDefaultSoundName = new NSString("DefaultSoundName");
        public NSUserNotification() { }
        public string Title { get; set; }
        public string Subtitle { get; set; }
        public string InformativeText { get; set; }
        public string SoundName { get; set; }
        public string Identifier { get; set; }
        public NSDictionary UserInfo { get; set; }
        public bool HasActionButton { get; set; }
        public string ActionButtonTitle { get; set; }
        public string OtherButtonTitle { get; set; }
        public NSImage ContentImage { get; set; }
        public NSDate DeliveryDate { get; set; }
        public NSDate ActualDeliveryDate { get; internal set; }
        public bool Presented { get; internal set; }
        public NSUserNotificationActivationType ActivationType { get; internal set; }
    }
}
