// Stands in for Xamarin.Mac AppKit.NSStringAttributes, AppKit (macOS UI framework): the attributes of a run of text, kept in a dictionary.
using System;
using Foundation;

namespace AppKit
{
    public class NSStringAttributes
    {
        public NSStringAttributes() { Dictionary = new NSMutableDictionary(); }
        /// <summary>
        /// Copies the given dictionary, so later changes through these attributes never reach it,
        /// whereas Xamarin.Mac keeps and edits the dictionary it is given.
        /// </summary>
        public NSStringAttributes(NSDictionary dictionary) { Dictionary = dictionary == null ? new NSMutableDictionary() : new NSMutableDictionary(dictionary); }
        public NSMutableDictionary Dictionary { get; }
        T Get<T>(NSString key) where T : NSObject => Dictionary[key] as T;
        void Set(NSString key, NSObject value) { if (value == null) Dictionary.Remove(key); else Dictionary[key] = value; }
        public NSFont Font { get => Get<NSFont>(NSStringAttributeKey.Font); set => Set(NSStringAttributeKey.Font, value); }
        public NSColor ForegroundColor { get => Get<NSColor>(NSStringAttributeKey.ForegroundColor); set => Set(NSStringAttributeKey.ForegroundColor, value); }
        public NSColor BackgroundColor { get => Get<NSColor>(NSStringAttributeKey.BackgroundColor); set => Set(NSStringAttributeKey.BackgroundColor, value); }
        public NSColor UnderlineColor { get => Get<NSColor>(NSStringAttributeKey.UnderlineColor); set => Set(NSStringAttributeKey.UnderlineColor, value); }
        public NSParagraphStyle ParagraphStyle { get => Get<NSParagraphStyle>(NSStringAttributeKey.ParagraphStyle); set => Set(NSStringAttributeKey.ParagraphStyle, value); }
        public NSShadow Shadow { get => Get<NSShadow>(NSStringAttributeKey.Shadow); set => Set(NSStringAttributeKey.Shadow, value); }
        public NSCursor Cursor { get => Get<NSCursor>(NSStringAttributeKey.Cursor); set => Set(NSStringAttributeKey.Cursor, value); }
        public NSObject Link { get => Dictionary[NSStringAttributeKey.Link]; set => Set(NSStringAttributeKey.Link, value); }
        public int? UnderlineStyle { get => (Dictionary[NSStringAttributeKey.UnderlineStyle] as NSNumber)?.Int32Value; set => Set(NSStringAttributeKey.UnderlineStyle, value == null ? null : new NSNumber(value.Value)); }
        public float? BaselineOffset { get => (Dictionary[NSStringAttributeKey.BaselineOffset] as NSNumber)?.FloatValue; set => Set(NSStringAttributeKey.BaselineOffset, value == null ? null : new NSNumber(value.Value)); }
        public float? KerningAdjustment { get => (Dictionary[NSStringAttributeKey.KerningAdjustment] as NSNumber)?.FloatValue; set => Set(NSStringAttributeKey.KerningAdjustment, value == null ? null : new NSNumber(value.Value)); }
        public string ToolTip { get => Dictionary[NSStringAttributeKey.ToolTip]?.ToString(); set => Set(NSStringAttributeKey.ToolTip, value == null ? null : new NSString(value)); }
        public static implicit operator NSDictionary(NSStringAttributes attributes) => attributes?.Dictionary;
        public float? StrokeWidth { get => (Dictionary[new NSString("NSStrokeWidth")] as NSNumber)?.FloatValue; set => Set(new NSString("NSStrokeWidth"), value == null ? null : new NSNumber(value.Value)); }
        public NSColor StrokeColor { get => Get<NSColor>(new NSString("NSStrokeColor")); set => Set(new NSString("NSStrokeColor"), value); }
    }
}
