// Stands in for Xamarin.Mac AppKit.NSSavePanel, AppKit (macOS UI framework): keeps its settings; RunModal answers OK with the Url a caller set (nothing is chosen here).
using System;
using Foundation;

namespace AppKit
{
    public class NSSavePanel : NSPanel
    {
        public NSSavePanel() { }
        public static NSSavePanel SavePanel => new NSSavePanel();
        public virtual NSUrl Url { get; set; }
        public virtual NSUrl DirectoryUrl { get; set; }
        public virtual string NameFieldStringValue { get; set; }
        public virtual string Prompt { get; set; }
        public virtual string Message { get; set; }
        public virtual bool CanCreateDirectories { get; set; } = true;
        public virtual bool ShowsHiddenFiles { get; set; }
        public virtual bool TreatsFilePackagesAsDirectories { get; set; }
        public virtual string[] AllowedFileTypes { get; set; }
        public virtual NSView AccessoryView { get; set; }
        public virtual INSOpenSavePanelDelegate Delegate { get; set; }
        public virtual nint RunModal() => Url != null ? 1 : 0;
        public virtual void BeginSheet(NSWindow window, Action<nint> onComplete) => onComplete?.Invoke(RunModal());
        public virtual void Begin(Action<nint> onComplete) => onComplete?.Invoke(RunModal());
    }
}
