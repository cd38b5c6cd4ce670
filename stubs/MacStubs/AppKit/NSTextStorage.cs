// Stands in for Xamarin.Mac AppKit.NSTextStorage, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSTextStorage : NSMutableAttributedString
    {
        internal NSTextStorage(NSTextView owner) { }
        public NSTextStorage() { }
        public virtual void SetString(NSAttributedString attrString) { Value = attrString?.ToString() ?? ""; Attributes = attrString?.Attributes ?? new NSStringAttributes(); }
    }
}
