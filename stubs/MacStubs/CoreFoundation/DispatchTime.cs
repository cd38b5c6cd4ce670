// Stands in for Xamarin.Mac CoreFoundation.DispatchTime, CoreFoundation (macOS).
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

namespace CoreFoundation
{
    public struct DispatchTime
    {
    public static readonly DispatchTime Now = new DispatchTime(TimeSpan.Zero);
    public static readonly DispatchTime Forever = new DispatchTime(Timeout.InfiniteTimeSpan);
    internal DispatchTime(TimeSpan delay) { Delay = delay; }
    public DispatchTime(DispatchTime when, TimeSpan delta) { Delay = when.Delay + delta; }
    public DispatchTime(DispatchTime when, long deltaNanoseconds) { Delay = when.Delay + TimeSpan.FromTicks(deltaNanoseconds / 100); }
    internal TimeSpan Delay { get; }
    }
}
