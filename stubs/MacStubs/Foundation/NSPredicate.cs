// Stands in for Xamarin.Mac Foundation.NSPredicate, Foundation (macOS base framework): keeps the format; no object store evaluates it here.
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
    public class NSPredicate : NSObject
    {
    NSPredicate(string format, object[] args) { PredicateFormat = format; Arguments = args; }
    public static NSPredicate FromFormat(string format, params NSObject[] args) => new NSPredicate(format, args);
    public static NSPredicate FromFormat(string format) => new NSPredicate(format, new object[0]);
    public string PredicateFormat { get; }
    internal object[] Arguments { get; }
    
    }
}
