// Stands in for Xamarin.Mac AppKit.NSAlert, AppKit (macOS UI framework): its window shows the texts and buttons; RunModal makes it the application's modal window until one of its buttons is performed (first 1000, second 1001, third 1002).
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;

namespace AppKit
{
    public class NSAlert : NSObject
    {
        readonly List<NSButton> _buttons = new List<NSButton>();
        Action<nint> _sheetEnded;
        public NSAlert() { }
        public virtual string MessageText { get; set; } = "";
        public virtual string InformativeText { get; set; } = "";
        public virtual NSAlertStyle AlertStyle { get; set; }
        public virtual NSImage Icon { get; set; }
        public virtual bool ShowsSuppressionButton { get; set; }
        public virtual NSButton SuppressionButton { get; } = NSButton.CreateCheckbox("Do not show this message again", null);
        public virtual NSView AccessoryView { get; set; }
        public virtual bool ShowsHelp { get; set; }
        public virtual NSButton[] Buttons => _buttons.ToArray();
        public virtual NSWindow Window { get; } = new NSPanel();
        /// <summary>Adds a button that answers the alert with its tag: 1000 for the first, 1001 for the second, ...</summary>
        public virtual NSButton AddButton(string title)
        {
            var b = new NSButton { Title = title, Tag = 1000 + _buttons.Count };
            b.Activated += (s, e) => Answer(b.Tag);
            _buttons.Add(b);
            return b;
        }
        /// <summary>Shows the alert as the modal window until a button answers it; then takes the window away.</summary>
        public virtual nint RunModal()
        {
            Layout();
            Console.WriteLine($"alert: {MessageText} {InformativeText} [{string.Join("|", _buttons.Select(b => b.Title))}]");
            try { return NSApplication.SharedApplication.RunModalForWindow(Window); }
            finally { Window.OrderOut(this); NSApplication.SharedApplication.RemoveWindow(Window); }
        }
        /// <summary>Shows the alert as a sheet on the window; a button ends the sheet and the handler hears its code.</summary>
        public virtual void BeginSheetModalForWindow(NSWindow window, Action<nint> handler)
        {
            Layout();
            _sheetEnded = handler;
            window.BeginSheet(Window, code => { NSApplication.SharedApplication.RemoveWindow(Window); _sheetEnded?.Invoke(code); });
        }
        public virtual void BeginSheet(NSWindow window, Action<nint> handler) => BeginSheetModalForWindow(window, handler);
        void Answer(nint code)
        {
            if (Window.SheetParent is { } parent) parent.EndSheet(Window, code);
            else NSApplication.SharedApplication.EndModal(Window, code);
        }
        /// <summary>Lays the texts, the accessory view, the suppression box and the buttons (one OK button when none was added) in the window.</summary>
        public virtual void Layout()
        {
            if (_buttons.Count == 0) AddButton("OK");
            var views = new List<NSView>
            {
                new NSTextField { StringValue = MessageText ?? "", Editable = false, Bezeled = false },
                new NSTextField { StringValue = InformativeText ?? "", Editable = false, Bezeled = false },
            };
            if (AccessoryView != null) views.Add(AccessoryView);
            if (ShowsSuppressionButton) views.Add(SuppressionButton);
            views.AddRange(_buttons);
            foreach (var v in views) v.RemoveFromSuperview();
            Window.ContentView.Subviews = views.ToArray();
        }
        public virtual Func<NSAlert, bool> ShowHelp { get; set; }
    }
}
