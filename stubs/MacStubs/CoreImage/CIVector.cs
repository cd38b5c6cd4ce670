// Stands in for Xamarin.Mac CoreImage.CIVector, CoreImage (macOS image filters).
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
    public class CIVector : NSObject
    {
    public CIVector(nfloat x, nfloat y, nfloat z, nfloat w) { Values = new[] { x, y, z, w }; }
    public CIVector(nfloat[] values) { Values = values; }
    public static CIVector Create(nfloat x, nfloat y, nfloat z, nfloat w) => new CIVector(x, y, z, w);
    internal nfloat[] Values { get; }
    }
}
