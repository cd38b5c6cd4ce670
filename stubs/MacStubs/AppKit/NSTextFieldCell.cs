// Stands in for Xamarin.Mac AppKit.NSTextFieldCell, AppKit (macOS UI framework).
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
    public class NSTextFieldCell : NSActionCell
    {
    public NSTextFieldCell() { }
    public NSTextFieldCell(string aString) : base(aString) { }
    protected internal NSTextFieldCell(NativeHandle handle) : base(handle) { }
    public NSTextFieldCell(NSCoder coder) { }
    public virtual NSColor TextColor { get; set; }
    public virtual NSColor BackgroundColor { get; set; }
    public virtual bool DrawsBackground { get; set; }
    public virtual string PlaceholderString { get; set; }
    public virtual NSAttributedString PlaceholderAttributedString { get; set; }
    }
}
