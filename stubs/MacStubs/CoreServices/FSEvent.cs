// Stands in for Xamarin.Mac CoreServices.FSEvent, CoreServices (macOS file events).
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
    public struct FSEvent
    {
    public FSEvent(ulong id, string path, FSEventStreamEventFlags flags) { Id = id; Path = path; Flags = flags; }
    public ulong Id { get; }
    public string Path { get; }
    public FSEventStreamEventFlags Flags { get; }
    public override string ToString() => $"{Id} {Flags} {Path}";
    }
}
