// Stands in for Xamarin.Mac AppKit.NSParagraphStyle, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSParagraphStyle : NSObject
    {
        public NSParagraphStyle() { }
        public static NSParagraphStyle Default => new NSParagraphStyle();
        public static NSParagraphStyle DefaultParagraphStyle => new NSParagraphStyle();
        public virtual NSTextAlignment Alignment { get; set; } = NSTextAlignment.Natural;
        public virtual NSLineBreakMode LineBreakMode { get; set; }
        public virtual nfloat LineSpacing { get; set; }
        public virtual nfloat ParagraphSpacing { get; set; }
        public virtual nfloat ParagraphSpacingBefore { get; set; }
        public virtual nfloat FirstLineHeadIndent { get; set; }
        public virtual nfloat HeadIndent { get; set; }
        public virtual nfloat TailIndent { get; set; }
        public virtual nfloat MinimumLineHeight { get; set; }
        public virtual nfloat MaximumLineHeight { get; set; }
        public virtual nfloat LineHeightMultiple { get; set; }
        public virtual NSObject MutableCopy() => new NSMutableParagraphStyle { Alignment = Alignment, LineBreakMode = LineBreakMode, LineSpacing = LineSpacing, ParagraphSpacing = ParagraphSpacing, MinimumLineHeight = MinimumLineHeight, MaximumLineHeight = MaximumLineHeight, LineHeightMultiple = LineHeightMultiple };
    }
}
