// Stands in for Xamarin.Mac CoreImage.CIColorClamp, CoreImage (macOS image filters).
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
using ImageIO;
using CoreData;
using MediaLibrary;
using AVFoundation;
using CoreServices;
using CoreText;
using CoreMedia;
using Security;
using MobileCoreServices;

namespace CoreImage
{
    public class CIColorClamp : CIFilter
    {
    public CIColorClamp() : base("CIColorClamp") { }
    public virtual CIVector MinComponents { get; set; }
    public virtual CIVector MaxComponents { get; set; }
    }
}
