// Stands in for Xamarin.Mac Security.SecAccessible, Security (macOS keychain).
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
using CoreMedia;
using MobileCoreServices;

namespace Security
{
    public enum SecAccessible
    {
        Invalid = -1,
        WhenUnlocked = 0,
        AfterFirstUnlock = 1,
        Always = 2,
        WhenUnlockedThisDeviceOnly = 3,
        AfterFirstUnlockThisDeviceOnly = 4,
        AlwaysThisDeviceOnly = 5,
        WhenPasscodeSetThisDeviceOnly = 6,
    }
}
