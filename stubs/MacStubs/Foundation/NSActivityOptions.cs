// Stands in for Xamarin.Mac Foundation.NSActivityOptions, Foundation (macOS base framework).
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
    [Flags]
    public enum NSActivityOptions : ulong
    {
        IdleDisplaySleepDisabled = 1099511627776,
        IdleSystemSleepDisabled = 1048576,
        SuddenTerminationDisabled = 16384,
        AutomaticTerminationDisabled = 32768,
        UserInitiated = 16777215,
        Background = 255,
        LatencyCritical = 1095216660480,
    }
}
