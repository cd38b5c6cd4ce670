// Stands in for Xamarin.Mac AppKit.NSRunningApplication, AppKit (macOS UI framework): the processes of this machine; the bundle identifier is the process name.
using System;
using System.Linq;
using Foundation;

namespace AppKit
{
    public class NSRunningApplication : NSObject
    {
        readonly System.Diagnostics.Process _process;
        NSRunningApplication(System.Diagnostics.Process process) { _process = process; }
        public static NSRunningApplication CurrentApplication { get; } = new NSRunningApplication(System.Diagnostics.Process.GetCurrentProcess());
        internal static NSRunningApplication[] All() => System.Diagnostics.Process.GetProcesses().Select(p => new NSRunningApplication(p)).ToArray();
        public static NSRunningApplication[] GetRunningApplications(string bundleIdentifier) => bundleIdentifier == NSBundle.MainBundle.BundleIdentifier ? new[] { CurrentApplication } : All().Where(a => a.BundleIdentifier == bundleIdentifier).ToArray();
        public static NSRunningApplication GetRunningApplication(int pid) { try { return new NSRunningApplication(System.Diagnostics.Process.GetProcessById(pid)); } catch (ArgumentException) { return null; } }
        public virtual string BundleIdentifier => this == CurrentApplication ? NSBundle.MainBundle.BundleIdentifier : SafeName;
        public virtual string LocalizedName => SafeName;
        string SafeName { get { try { return _process.ProcessName; } catch (InvalidOperationException) { return null; } } }
        public virtual int ProcessIdentifier => _process.Id;
        public virtual NSUrl BundleUrl => this == CurrentApplication ? NSBundle.MainBundle.BundleUrl : null;
        public virtual NSUrl ExecutableUrl { get { try { return _process.MainModule?.FileName is { } f ? NSUrl.FromFilename(f) : null; } catch (Exception) { return null; } } }
        public virtual bool Terminated { get { try { return _process.HasExited; } catch (InvalidOperationException) { return true; } } }
        public virtual bool Active => this == CurrentApplication && NSApplication.SharedApplication.Active;
        public virtual NSApplicationActivationPolicy ActivationPolicy => NSApplicationActivationPolicy.Regular;
        public virtual bool Activate(NSApplicationActivationOptions options) => true;
        public virtual bool Terminate() { try { _process.CloseMainWindow(); return true; } catch (InvalidOperationException) { return false; } }
        public virtual bool ForceTerminate() { try { _process.Kill(); return true; } catch (Exception) { return false; } }
        public virtual bool Hide() => true;
    }
}
