// Stands in for Xamarin.Mac CoreAnimation.CAPropertyAnimation, CoreAnimation (macOS layers).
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

namespace CoreAnimation
{
    public class CAPropertyAnimation : CAAnimation
    {
    public virtual string KeyPath { get; set; }
    public virtual bool Additive { get; set; }
    public virtual bool Cumulative { get; set; }
    }
}
