// Stands in for Xamarin.Mac AppKit.NSButton, AppKit (macOS UI framework): title, image and state; PerformClick moves a switch/toggle to its cell's next state and a radio on, then raises Activated and the action.
using System;
using System.Linq;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    /// <summary>
    /// Keeps title, image and state in its cell and draws nothing; a click changes the state of
    /// toggle types and turns off sibling radios that share the action.
    /// </summary>
    public class NSButton : NSControl
    {
        public NSButton() { }
        public NSButton(CGRect frameRect) : base(frameRect) { }
        public NSButton(NSCoder coder) : base(coder) { }
        protected NSButton(NSObjectFlag t) : base(t) { }
        protected internal NSButton(NativeHandle handle) : base(handle) { }
        internal override NSCell CreateCell() => new NSButtonCell();
        NSButtonCell ButtonCell => Cell as NSButtonCell ?? new NSButtonCell();
        public static NSButton CreateButton(string title, NSImage image, Action action) { var b = new NSButton { Title = title, Image = image }; b.Activated += (s, e) => action?.Invoke(); return b; }
        public static NSButton CreateButton(string title, Action action) => CreateButton(title, null, action);
        public static NSButton CreateCheckbox(string title, Action action) { var b = CreateButton(title, action); b.SetButtonType(NSButtonType.Switch); return b; }
        public virtual string Title { get => Cell.Title; set => Cell.Title = value; }
        public virtual NSAttributedString AttributedTitle { get => Cell.AttributedTitle; set => Cell.AttributedTitle = value; }
        public virtual string AlternateTitle { get => ButtonCell.AlternateTitle; set => ButtonCell.AlternateTitle = value; }
        public virtual NSImage Image { get => Cell.Image; set => Cell.Image = value; }
        public virtual NSImage AlternateImage { get => ButtonCell.AlternateImage; set => ButtonCell.AlternateImage = value; }
        public virtual NSCellImagePosition ImagePosition { get => ButtonCell.ImagePosition; set => ButtonCell.ImagePosition = value; }
        public virtual NSImageScale ImageScaling { get => ButtonCell.ImageScaling; set => ButtonCell.ImageScaling = value; }
        public virtual NSBezelStyle BezelStyle { get => ButtonCell.BezelStyle; set => ButtonCell.BezelStyle = value; }
        public virtual bool Bordered { get => Cell.Bordered; set => Cell.Bordered = value; }
        public virtual bool Transparent { get; set; }
        public virtual NSCellStateValue State { get => Cell.State; set => Cell.State = value; }
        public virtual bool AllowsMixedState { get; set; }
        public virtual string KeyEquivalent { get; set; } = "";
        public virtual NSEventModifierMask KeyEquivalentModifierMask { get; set; }
        public virtual NSColor ContentTintColor { get; set; }
        public virtual void SetButtonType(NSButtonType aType) => ButtonCell.SetButtonType(aType);
        internal override void Clicked()
        {
            switch (ButtonCell.ButtonType)
            {
                case NSButtonType.Switch:
                case NSButtonType.PushOnPushOff:
                case NSButtonType.Toggle:
                case NSButtonType.OnOff:
                    // Cell.NextState flips On and Off and turns Mixed into On, so a click never
                    // reaches Mixed even when AllowsMixedState is set, unlike AppKit.
                    State = (NSCellStateValue)(long)Cell.NextState;
                    break;
                case NSButtonType.Radio:
                    State = NSCellStateValue.On;
                    foreach (var sibling in Superview?.Subviews.OfType<NSButton>() ?? Enumerable.Empty<NSButton>())
                        if (sibling != this && sibling.ButtonCell.ButtonType == NSButtonType.Radio && sibling.Action?.Name == Action?.Name) sibling.State = NSCellStateValue.Off;
                    break;
            }
        }
        public virtual void Highlight(bool flag) => Highlighted = flag;
    }
}
