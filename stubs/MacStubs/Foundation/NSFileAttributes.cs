// Stands in for Xamarin.Mac Foundation.NSFileAttributes, Foundation (macOS base framework).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Runtime.InteropServices;
using AppKit;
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

namespace Foundation
{
    public class NSFileAttributes
    {
    public ulong? Size { get; set; }
    public NSDate ModificationDate { get; set; }
    public NSDate CreationDate { get; set; }
    public NSFileType? Type { get; set; }
    public nuint? PosixPermissions { get; set; }
    public bool? Immutable { get; set; }
    public bool? ExtensionHidden { get; set; }
    public ulong? SystemNumber { get; set; }
    public ulong? SystemFileNumber { get; set; }
    }
}
