// Stands in for Xamarin.Mac Foundation.NSAttributedString, Foundation (macOS base framework): the text and its attributes (nothing lays it out).
using System;
using AppKit;
using CoreGraphics;

namespace Foundation
{
    public class NSAttributedString : NSObject
    {
        public NSAttributedString() : this("") { }
        public NSAttributedString(string str) { Value = str ?? ""; Attributes = new NSStringAttributes(); }
        public NSAttributedString(string str, NSStringAttributes attributes) { Value = str ?? ""; Attributes = attributes ?? new NSStringAttributes(); }
        public NSAttributedString(string str, NSDictionary attributes) : this(str, new NSStringAttributes(attributes)) { }
        public NSAttributedString(NSString str, NSDictionary attributes) : this(str?.ToString(), new NSStringAttributes(attributes)) { }
        public NSAttributedString(string str, NSFont font = null, NSColor foregroundColor = null, NSColor backgroundColor = null, NSColor strokeColor = null, NSColor underlineColor = null, NSColor strikethroughColor = null, NSUnderlineStyle underlineStyle = NSUnderlineStyle.None, NSUnderlineStyle strikethroughStyle = NSUnderlineStyle.None, NSParagraphStyle paragraphStyle = null, float strokeWidth = 0, NSShadow shadow = null, NSUrl link = null, bool superscript = false, NSObject attachment = null, NSLigatureType ligature = NSLigatureType.Default, float baselineOffset = 0, float kerningAdjustment = 0, float obliqueness = 0, float expansion = 0, NSCursor cursor = null, string toolTip = null, int characterShape = 0, NSObject glyphInfo = null, NSArray writingDirection = null, bool markedClauseSegment = false, NSTextLayoutOrientation verticalGlyphForm = NSTextLayoutOrientation.Horizontal, NSObject textAlternatives = null, NSSpellingState spellingState = NSSpellingState.None)
            : this(str, new NSStringAttributes { Font = font, ForegroundColor = foregroundColor, BackgroundColor = backgroundColor, ParagraphStyle = paragraphStyle, Link = link, UnderlineStyle = (int)underlineStyle, Shadow = shadow, BaselineOffset = baselineOffset }) { }
        internal string Value { get; set; }
        internal NSStringAttributes Attributes { get; set; }
        public nint Length => Value.Length;
        public virtual NSString MutableString => new NSString(Value);
        public CGSize Size => NSStringDrawing.Measure(Value, Attributes?.Font);
        public CGRect BoundingRectWithSize(CGSize size, NSStringDrawingOptions options) => new CGRect(CGPoint.Empty, Size);
        public NSDictionary GetAttributes(nint location, out NSRange effectiveRange) { effectiveRange = new NSRange(0, Length); return Attributes.Dictionary; }
        public override string ToString() => Value;
        public void DrawString(CGRect rect) { }
        public void DrawString(CGPoint point) { }
        public CGRect GetBoundingRect(CGSize size, NSStringDrawingOptions options) => new CGRect(CGPoint.Empty, Size);
    }
}
