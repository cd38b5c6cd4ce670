// Stands in for Xamarin.Mac AppKit.NSWorkspace, AppKit (macOS UI framework): answers from this machine; opening a URL or file prints what it would open and succeeds.
using System;
using System.Collections.Generic;
using System.IO;
using Foundation;
using CoreGraphics;

namespace AppKit
{
    /// <summary>
    /// Launches nothing, unlike AppKit: opening a URL or file, or revealing one, prints the path
    /// and reports success for any non-null one. A custom icon lives only in this object's memory,
    /// not on the file, and a path with no stored icon gets a blank 32 by 32 image. Its
    /// notification center is its own, and nothing here posts the sleep, wake or power-off
    /// notifications.
    /// </summary>
    public class NSWorkspace : NSObject
    {
        public static readonly NSString WillSleepNotification = new NSString("NSWorkspaceWillSleepNotification");
        public static readonly NSString DidWakeNotification = new NSString("NSWorkspaceDidWakeNotification");
        public static readonly NSString WillPowerOffNotification = new NSString("NSWorkspaceWillPowerOffNotification");
        public static readonly NSString ScreensDidSleepNotification = new NSString("NSWorkspaceScreensDidSleepNotification");
        public static readonly NSString ScreensDidWakeNotification = new NSString("NSWorkspaceScreensDidWakeNotification");
        public static NSWorkspace SharedWorkspace { get; } = new NSWorkspace();
        public virtual NSNotificationCenter NotificationCenter { get; } = new NSNotificationCenter();
        public virtual bool OpenUrl(NSUrl url) { Console.WriteLine("open " + url); return url != null; }
        public virtual bool OpenFile(string fullPath) { Console.WriteLine("open " + fullPath); return fullPath != null; }
        public virtual bool OpenFile(string fullPath, string appName) => OpenFile(fullPath);
        public virtual bool SelectFile(string fullPath, string rootFullPath) { Console.WriteLine("reveal " + fullPath); return fullPath != null; }
        readonly Dictionary<string, NSImage> _icons = new Dictionary<string, NSImage>();
        public virtual NSImage IconForFile(string fullPath) { lock (_icons) return fullPath != null && _icons.TryGetValue(fullPath, out var icon) ? icon : new NSImage(new CGSize(32, 32)) { Name = fullPath }; }
        public virtual NSImage IconForFileType(string fileType) => new NSImage(new CGSize(32, 32)) { Name = fileType };
        /// <summary>Keeps the icon set on a file, so IconForFile can give it back.</summary>
        public virtual bool SetIconforFile(NSImage image, string fullPath, NSWorkspaceIconCreationOptions options)
        {
            if (!File.Exists(fullPath) && !Directory.Exists(fullPath)) return false;
            lock (_icons) { if (image == null) _icons.Remove(fullPath); else _icons[fullPath] = image; }
            return true;
        }
        public static class Notifications
        {
            static NSObject Observe(NSString name, EventHandler<NSNotificationEventArgs> handler) => SharedWorkspace.NotificationCenter.AddObserver(name, n => handler(n.Object, new NSNotificationEventArgs(n)));
            public static NSObject ObserveWillSleep(EventHandler<NSNotificationEventArgs> handler) => Observe(WillSleepNotification, handler);
            public static NSObject ObserveDidWake(EventHandler<NSNotificationEventArgs> handler) => Observe(DidWakeNotification, handler);
            public static NSObject ObserveWillPowerOff(EventHandler<NSNotificationEventArgs> handler) => Observe(WillPowerOffNotification, handler);
            public static NSObject ObserveScreensDidSleep(EventHandler<NSNotificationEventArgs> handler) => Observe(ScreensDidSleepNotification, handler);
            public static NSObject ObserveScreensDidWake(EventHandler<NSNotificationEventArgs> handler) => Observe(ScreensDidWakeNotification, handler);
        }
    }
}
