// Stands in for Xamarin.Mac Foundation.NSMutableDictionary, Foundation (macOS base framework).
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
    public class NSMutableDictionary : NSDictionary
    {
    public NSMutableDictionary() { }
    public NSMutableDictionary(NSDictionary other) : base(other) { }
    public override void SetValueForKey(NSObject value, NSString key) => Items[key] = value;
    public void RemoveObjectForKey(NSObject key) => Items.Remove(key);
    public void LowlevelSetObject(NSObject obj, IntPtr key) => Items[Runtime.GetNSObject(key)] = obj;
    }
}
