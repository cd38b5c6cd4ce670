// Stands in for Xamarin.Mac AppKit.NSParagraphStyle, AppKit (macOS UI framework).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Runtime.InteropServices;
using Foundation;
using ObjCRuntime;
using CoreGraphics;
using CoreFoundation;
using CoreAnimation;
using WebKit;
using CoreImage;
using ImageIO;
using CoreData;
using MediaLibrary;
using AVFoundation;
using CoreServices;
using CoreText;
using CoreMedia;
using Security;
using MobileCoreServices;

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
