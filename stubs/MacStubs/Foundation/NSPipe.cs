// Stands in for Xamarin.Mac Foundation.NSPipe, Foundation (macOS base framework): the output stream of the process it is given to.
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
    public class NSPipe : NSObject
    {
    readonly NSFileHandle _read = new NSFileHandle();
    public NSPipe() { }
    public static NSPipe Create() => new NSPipe();
    public NSFileHandle ReadHandle => _read;
    public NSFileHandle WriteHandle { get; } = new NSFileHandle();
    internal void Attach(Stream stream) => _read.Stream = stream;
    }
}
