// Stands in for Xamarin.Mac WebKit.WebScriptObject, WebKit (macOS web view): the page's window object; values set on it are kept by key (no script runs).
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

namespace WebKit
{
    public class WebScriptObject : NSObject
    {
    public Dictionary<string, NSObject> Values { get; } = new Dictionary<string, NSObject>();
    public override void SetValueForKey(NSObject value, NSString key) => Values[key.ToString()] = value;
    }
}
