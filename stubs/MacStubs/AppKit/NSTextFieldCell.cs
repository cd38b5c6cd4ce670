// Stands in for Xamarin.Mac AppKit.NSTextFieldCell, AppKit (macOS UI framework).
using System;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSTextFieldCell : NSActionCell
    {
        public NSTextFieldCell() { }
        public NSTextFieldCell(string aString) : base(aString) { }
        protected internal NSTextFieldCell(NativeHandle handle) : base(handle) { }
        /// <summary>
        /// The coder is ignored here; AppKit decodes the cell from it.
        /// </summary>
        public NSTextFieldCell(NSCoder coder) { }
        public virtual NSColor TextColor { get; set; }
        public virtual NSColor BackgroundColor { get; set; }
        public virtual bool DrawsBackground { get; set; }
        public virtual string PlaceholderString { get; set; }
        public virtual NSAttributedString PlaceholderAttributedString { get; set; }
    }
}
