// Stands in for Xamarin.Mac AppKit.NSAlert, AppKit (macOS UI framework): keeps its texts and buttons; RunModal answers the first button (no one is there to choose).
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace AppKit
{
    public class NSAlert : NSObject
    {
        readonly List<NSButton> _buttons = new List<NSButton>();
        public NSAlert() { }
        public static NSAlert WithMessage(string message, string defaultButton, string alternateButton, string otherButton, string full) { var a = new NSAlert { MessageText = message, InformativeText = full }; foreach (var b in new[] { defaultButton, alternateButton, otherButton }) if (b != null) a.AddButton(b); return a; }
        public virtual string MessageText { get; set; } = "";
        public virtual string InformativeText { get; set; } = "";
        public virtual NSAlertStyle AlertStyle { get; set; }
        public virtual NSImage Icon { get; set; }
        public virtual bool ShowsSuppressionButton { get; set; }
        public virtual NSButton SuppressionButton { get; } = new NSButton();
        public virtual NSView AccessoryView { get; set; }
        public virtual bool ShowsHelp { get; set; }
        public virtual NSButton[] Buttons => _buttons.ToArray();
        public virtual NSWindow Window { get; } = new NSPanel();
        public virtual NSButton AddButton(string title) { var b = new NSButton { Title = title, Tag = 1000 + _buttons.Count }; _buttons.Add(b); return b; }
        public virtual nint RunModal() { Console.WriteLine($"alert: {MessageText} {InformativeText} [{string.Join("|", _buttons.Select(b => b.Title))}]"); return 1000; }
        public virtual void BeginSheetForResponse(NSWindow sheetWindow, Action<nint> onEnded) => onEnded?.Invoke(RunModal());
        public virtual void BeginSheet(NSWindow window, Action<nint> handler) => handler?.Invoke(RunModal());
        public virtual void Layout() { }
        public virtual Func<NSAlert, bool> ShowHelp { get; set; }
    }
}
