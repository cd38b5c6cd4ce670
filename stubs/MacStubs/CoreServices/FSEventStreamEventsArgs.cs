// Stands in for Xamarin.Mac CoreServices.FSEventStreamEventsArgs, CoreServices (macOS file events).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Runtime.InteropServices;
using AppKit;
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
using CoreText;
using CoreMedia;
using Security;
using MobileCoreServices;

namespace CoreServices
{
    public class FSEventStreamEventsArgs : EventArgs
    {
    public FSEventStreamEventsArgs(FSEvent[] events) { Events = events; }
    public FSEvent[] Events { get; }
    }
}
