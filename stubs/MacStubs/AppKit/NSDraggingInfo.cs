// Stands in for Xamarin.Mac AppKit.NSDraggingInfo, AppKit (macOS UI framework): a drag a caller makes up: the pasteboard holds what is dropped.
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
    public class NSDraggingInfo : NSObject, INSDraggingInfo
    {
    public NSDraggingInfo(NSPasteboard pasteboard, NSDragOperation mask = NSDragOperation.Copy) { DraggingPasteboard = pasteboard; DraggingSourceOperationMask = mask; }
    public NSPasteboard DraggingPasteboard { get; }
    public CGPoint DraggingLocation { get; set; }
    public NSDragOperation DraggingSourceOperationMask { get; }
    public NSObject DraggingSource { get; set; }
    public nint DraggingSequenceNumber { get; set; }
    public NSWindow DraggingDestinationWindow { get; set; }
    }
}
