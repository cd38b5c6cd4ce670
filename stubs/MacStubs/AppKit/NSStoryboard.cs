// Stands in for Xamarin.Mac AppKit.NSStoryboard, AppKit (macOS UI framework): the app builds its UI in code: no storyboard file is loaded.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using System.Runtime.InteropServices;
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
using Security;
using MobileCoreServices;

namespace AppKit
{
    public class NSStoryboard : NSObject
    {
    NSStoryboard(string name) { Name = name; }
    public static NSStoryboard FromName(string name, NSBundle storyboardBundleOrNil) => new NSStoryboard(name);
    internal string Name { get; }
    public virtual NSObject InstantiateInitialController() => null;
    public virtual NSObject InstantiateControllerWithIdentifier(string identifier) => null;
    }
}
