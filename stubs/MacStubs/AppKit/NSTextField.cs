// Stands in for Xamarin.Mac AppKit.NSTextField, AppKit (macOS UI framework): a label or text box: keeps text, colours and editing state.
using System;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSTextField : NSControl
    {
        public NSTextField() { }
        public NSTextField(CGRect frameRect) : base(frameRect) { }
        public NSTextField(NSCoder coder) : base(coder) { }
        protected NSTextField(NSObjectFlag t) : base(t) { }
        protected internal NSTextField(NativeHandle handle) : base(handle) { }
        internal override NSCell CreateCell() => new NSTextFieldCell { Editable = true, Selectable = true, Bezeled = true };
        NSTextFieldCell TextCell => Cell as NSTextFieldCell ?? new NSTextFieldCell();
        public static NSTextField CreateLabel(string stringValue) => new NSTextField { StringValue = stringValue, Editable = false, Selectable = false, Bezeled = false, DrawsBackground = false };
        public static NSTextField CreateWrappingLabel(string stringValue) { var label = CreateLabel(stringValue); label.LineBreakMode = NSLineBreakMode.ByWordWrapping; return label; }
        public static NSTextField CreateTextField(string stringValue) => new NSTextField { StringValue = stringValue };
        public virtual bool Editable { get => Cell.Editable; set => Cell.Editable = value; }
        public virtual bool Selectable { get => Cell.Selectable; set => Cell.Selectable = value; }
        public virtual bool Bezeled { get => Cell.Bezeled; set => Cell.Bezeled = value; }
        public virtual bool Bordered { get => Cell.Bordered; set => Cell.Bordered = value; }
        public virtual NSTextFieldBezelStyle BezelStyle { get; set; }
        public virtual bool DrawsBackground { get => TextCell.DrawsBackground; set => TextCell.DrawsBackground = value; }
        public virtual NSColor BackgroundColor { get => TextCell.BackgroundColor; set => TextCell.BackgroundColor = value; }
        public virtual NSColor TextColor { get => TextCell.TextColor; set => TextCell.TextColor = value; }
        public virtual string PlaceholderString { get => TextCell.PlaceholderString; set => TextCell.PlaceholderString = value; }
        public virtual NSAttributedString PlaceholderAttributedString { get => TextCell.PlaceholderAttributedString; set => TextCell.PlaceholderAttributedString = value; }
        public virtual nint MaximumNumberOfLines { get; set; }
        public virtual nfloat PreferredMaxLayoutWidth { get; set; }
        public virtual bool AllowsEditingTextAttributes { get; set; }
        public virtual bool AllowsDefaultTighteningForTruncation { get; set; }
        public virtual INSTextFieldDelegate Delegate { get; set; }
        public event EventHandler Changed;
        public event EventHandler EditingBegan;
        public event EventHandler EditingEnded;
        /// <summary>What typing does: sets the text and raises Changed (and the delegate's Changed).</summary>
        public virtual void TypeText(string text) { EditingBegan?.Invoke(this, EventArgs.Empty); StringValue = text; var n = NSNotification.FromName("NSControlTextDidChangeNotification", this); Changed?.Invoke(this, new NSNotificationEventArgs(n)); (Delegate as NSTextFieldDelegate)?.Changed(n); }
        public virtual void EndEditing() { var n = NSNotification.FromName("NSControlTextDidEndEditingNotification", this); EditingEnded?.Invoke(this, new NSNotificationEventArgs(n)); (Delegate as NSTextFieldDelegate)?.EditingEnded(n); }
        public virtual void SelectText(NSObject sender) { }
    }
}
