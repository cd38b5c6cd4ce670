// Stands in for Xamarin.Mac AppKit.NSCell, AppKit (macOS UI framework): the value and look of a control.
using System;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSCell : NSObject
    {
        public NSCell() { }
        public NSCell(string aString) { StringValue = aString; }
        public NSCell(NSImage image) { Image = image; }
        protected NSCell(NSObjectFlag t) { }
        protected internal NSCell(NativeHandle handle) { }
        public NSCell(NSCoder coder) { }
        string _string = "";
        NSAttributedString _attributed;
        public virtual string StringValue { get => _attributed?.ToString() ?? _string; set { _string = value ?? ""; _attributed = null; } }
        public virtual NSAttributedString AttributedStringValue { get => _attributed ?? new NSAttributedString(_string, new NSStringAttributes { Font = Font }); set => _attributed = value; }
        public virtual string Title { get => StringValue; set => StringValue = value; }
        public virtual NSAttributedString AttributedTitle { get => AttributedStringValue; set => AttributedStringValue = value; }
        public virtual NSImage Image { get; set; }
        public virtual NSFont Font { get; set; } = NSFont.SystemFontOfSize(13);
        public virtual NSTextAlignment Alignment { get; set; }
        public virtual NSLineBreakMode LineBreakMode { get; set; }
        public virtual bool Enabled { get; set; } = true;
        public virtual bool Editable { get; set; }
        public virtual bool Selectable { get; set; }
        public virtual bool Bordered { get; set; }
        public virtual bool Bezeled { get; set; }
        public virtual bool Scrollable { get; set; }
        public virtual bool Wraps { get; set; }
        public virtual bool Highlighted { get; set; }
        public virtual bool TruncatesLastVisibleLine { get; set; }
        public virtual bool UsesSingleLineMode { get; set; }
        public virtual NSCellStateValue State { get; set; }
        public virtual NSBackgroundStyle BackgroundStyle { get; set; }
        public virtual NSControlSize ControlSize { get; set; }
        public virtual NSObject RepresentedObject { get; set; }
        public virtual NSView ControlView { get; set; }
        public virtual nint Tag { get; set; }
        public virtual CGSize CellSize => NSStringDrawing.Measure(StringValue, Font);
        public virtual CGSize CellSizeForBounds(CGRect bounds) => CellSize;
        public virtual CGRect DrawingRectForBounds(CGRect theRect) => theRect;
        public virtual CGRect TitleRectForBounds(CGRect theRect) => theRect;
        public virtual CGRect ImageRectForBounds(CGRect theRect) => theRect;
        public virtual void DrawWithFrame(CGRect cellFrame, NSView inView) { }
        public virtual void DrawInteriorWithFrame(CGRect cellFrame, NSView inView) { }
        public virtual void Highlight(bool flag, CGRect withFrame, NSView inView) => Highlighted = flag;
        public virtual NSColor BackgroundColor { get; set; }
        public virtual void SetButtonType(NSButtonType aType) { }
        public virtual string AccessibilityIdentifier { get; set; }
        public virtual nint NextState => State == NSCellStateValue.On ? (nint)(long)NSCellStateValue.Off : (nint)(long)NSCellStateValue.On;
        public virtual string Identifier { get; set; }
    }
}
