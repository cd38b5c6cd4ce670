// Stands in for Xamarin.Mac AppKit.NSMenuItem, AppKit (macOS UI framework): keeps its state; PerformAction closes its open menu, then raises Activated and the target/action.
using System;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSMenuItem : NSObject
    {
        public NSMenuItem() : this("") { }
        public NSMenuItem(string title) { Title = title; }
        public NSMenuItem(string title, EventHandler handler) : this(title) { Activated += handler; }
        public NSMenuItem(string title, string charCode, EventHandler handler) : this(title, handler) { KeyEquivalent = charCode; }
        public NSMenuItem(string title, string charCode) : this(title) { KeyEquivalent = charCode; }
        public NSMenuItem(string title, Selector selectorAction, string charCode) : this(title) { Action = selectorAction; KeyEquivalent = charCode; }
        public NSMenuItem(string title, string charCode, EventHandler handler, Func<NSMenuItem, bool> validator) : this(title, charCode, handler) { ValidateMenuItem = validator; }
        public static NSMenuItem SeparatorItem => new NSMenuItem { IsSeparatorItem = true };
        public virtual bool IsSeparatorItem { get; private set; }
        public virtual string Title { get; set; }
        public virtual NSAttributedString AttributedTitle { get; set; }
        public virtual string KeyEquivalent { get; set; } = "";
        public virtual NSEventModifierMask KeyEquivalentModifierMask { get; set; }
        public virtual NSCellStateValue State { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public virtual bool Hidden { get; set; }
        public virtual nint Tag { get; set; }
        public virtual NSImage Image { get; set; }
        public virtual NSMenu Submenu { get; set; }
        public virtual NSMenu Menu { get; internal set; }
        public virtual NSView View { get; set; }
        public virtual NSObject Target { get; set; }
        public virtual Selector Action { get; set; }
        public virtual NSObject RepresentedObject { get; set; }
        public virtual string ToolTip { get; set; }
        public virtual string Identifier { get; set; }
        public Func<NSMenuItem, bool> ValidateMenuItem { get; set; }
        public event EventHandler Activated;
        /// <summary>What choosing the item does: Activated, then the action on the target.</summary>
        public virtual void PerformAction()
        {
            // This stub checks only the Enabled flag and never consults ValidateMenuItem, unlike
            // Xamarin.Mac, where an auto-enabling menu asks the validator.
            if (!Enabled) return;
            // As in AppKit, the open menu closes before the chosen item's action runs.
            Menu?.CancelTracking();
            Activated?.Invoke(this, EventArgs.Empty);
            Action?.TryInvoke(Target, this);
        }
    }
}
