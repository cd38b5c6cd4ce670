// Stands in for Xamarin.Mac Security.SecStatusCode, Security (macOS keychain).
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
    public enum SecStatusCode
    {
        Success = 0,
        Param = -50,
        Allocate = -108,
        NotAvailable = -25291,
        AuthFailed = -25293,
        DuplicateItem = -25299,
        ItemNotFound = -25300,
        InteractionNotAllowed = -25308,
        Decode = -26275,
    }
}
