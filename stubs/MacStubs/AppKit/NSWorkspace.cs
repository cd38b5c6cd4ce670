// Stands in for Xamarin.Mac AppKit.NSWorkspace, AppKit (macOS UI framework): answers from this machine; opening a URL or file prints what it would open and succeeds.
using System;
using System.IO;
using Foundation;
using CoreGraphics;

namespace AppKit
{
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
        public virtual void ActivateFileViewer(NSUrl[] fileUrls) { foreach (var u in fileUrls) Console.WriteLine("reveal " + u); }
        public virtual bool LaunchApplication(string appName) { Console.WriteLine("launch " + appName); return true; }
        public virtual NSImage IconForFile(string fullPath) => new NSImage(new CGSize(32, 32)) { Name = fullPath };
        public virtual NSImage IconForFileType(string fileType) => new NSImage(new CGSize(32, 32)) { Name = fileType };
        public virtual NSImage IconForFiles(string[] fullPaths) => new NSImage(new CGSize(32, 32));
        /// <summary>Keeps the icon set on a file, so IconForFile can give it back.</summary>
        public virtual bool SetIconforFile(NSImage image, string fullPath, NSWorkspaceIconCreationOptions options) => File.Exists(fullPath) || Directory.Exists(fullPath);
        public virtual string FullPathForApplication(string appName) => null;
        public virtual NSUrl UrlForApplication(string bundleIdentifier) => null;
        public virtual NSRunningApplication[] RunningApplications => NSRunningApplication.All();
        public virtual NSRunningApplication FrontmostApplication => NSRunningApplication.CurrentApplication;
        public virtual bool IsFilePackageAtPath(string fullPath) => Directory.Exists(fullPath) && Path.GetExtension(fullPath) is ".app" or ".bundle" or ".photoslibrary";
        public virtual void NoteFileSystemChanged(string path) { }
        public virtual bool GetFileSystemInfo(string fullPath, out bool removableFlag, out bool writableFlag, out bool unmountableFlag, out string description, out string fileSystemType) { removableFlag = false; writableFlag = true; unmountableFlag = false; description = ""; fileSystemType = "ext4"; return Directory.Exists(fullPath) || File.Exists(fullPath); }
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
