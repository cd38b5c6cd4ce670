// Stands in for Xamarin.Mac AppKit.NSControl, AppKit (macOS UI framework): keeps its value and state; PerformClick raises Activated and sends the action to the target.
using System;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSControl : NSView
    {
        public NSControl() { }
        public NSControl(CGRect frameRect) : base(frameRect) { }
        public NSControl(NSCoder coder) : base(coder) { }
        protected NSControl(NSObjectFlag t) : base(t) { }
        protected internal NSControl(NativeHandle handle) : base(handle) { }
        NSCell _cell;
        public virtual NSCell Cell { get => _cell ??= CreateCell(); set => _cell = value; }
        internal virtual NSCell CreateCell() => new NSActionCell();
        public virtual string StringValue { get => Cell.StringValue; set => Cell.StringValue = value; }
        public virtual NSAttributedString AttributedStringValue { get => Cell.AttributedStringValue; set => Cell.AttributedStringValue = value; }
        public virtual int IntValue { get => int.TryParse(StringValue, out var v) ? v : (int)DoubleValue; set => StringValue = value.ToString(); }
        public virtual nint IntegerValue { get => IntValue; set => IntValue = (int)value; }
        public virtual double DoubleValue { get => double.TryParse(StringValue, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out var v) ? v : 0; set => StringValue = value.ToString(System.Globalization.CultureInfo.InvariantCulture); }
        public virtual float FloatValue { get => (float)DoubleValue; set => DoubleValue = value; }
        public virtual NSObject ObjectValue { get => new NSString(StringValue); set => StringValue = value?.ToString() ?? ""; }
        public virtual NSFont Font { get => Cell.Font; set => Cell.Font = value; }
        public virtual NSTextAlignment Alignment { get => Cell.Alignment; set => Cell.Alignment = value; }
        public virtual NSLineBreakMode LineBreakMode { get => Cell.LineBreakMode; set => Cell.LineBreakMode = value; }
        public virtual bool Enabled { get => Cell.Enabled; set => Cell.Enabled = value; }
        public virtual NSControlSize ControlSize { get; set; }
        public virtual bool Highlighted { get; set; }
        public virtual bool Continuous { get; set; }
        public virtual bool UsesSingleLineMode { get; set; }
        public virtual NSObject Formatter { get; set; }
        public virtual NSObject Target { get; set; }
        public virtual Selector Action { get; set; }
        public event EventHandler Activated;
        public virtual void SizeToFit() { var s = IntrinsicContentSize; if (s.Width >= 0) SetFrameSize(s); }
        public virtual CGSize SizeThatFits(CGSize size) => IntrinsicContentSize;
        public virtual void PerformClick(NSObject sender) { if (!Enabled) return; Clicked(); SendAction(Action, Target); }
        internal virtual void Clicked() { }
        public virtual bool SendAction(Selector theAction, NSObject theTarget)
        {
            Activated?.Invoke(this, EventArgs.Empty);
            return theAction?.TryInvoke(theTarget ?? (NSObject)Window?.WindowController ?? Window?.ContentViewController, this) ?? false;
        }
        public virtual void ValidateEditing() { }
        public virtual bool AbortEditing() => true;
        public virtual NSText CurrentEditor => null;
        public virtual bool RefusesFirstResponder { get; set; }
        public override CGSize IntrinsicContentSize => Cell.CellSize;
    }
}
