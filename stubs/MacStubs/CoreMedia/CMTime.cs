// Stands in for Xamarin.Mac CoreMedia.CMTime, CoreMedia (macOS media time).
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
using CoreServices;
using CoreText;
using Security;
using MobileCoreServices;

namespace CoreMedia
{
    public struct CMTime
    {
    public long Value;
    public int TimeScale;
    public CMTime(long value, int timescale) { Value = value; TimeScale = timescale; }
    public static CMTime FromSeconds(double seconds, int preferredTimeScale) => new CMTime((long)(seconds * preferredTimeScale), preferredTimeScale);
    public double Seconds => TimeScale == 0 ? 0 : (double)Value / TimeScale;
    public static readonly CMTime Zero = new CMTime(0, 1);
    }
}
