// Stands in for Xamarin.Mac Foundation.ArgumentSemantic, Foundation (macOS base framework).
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
    public enum ArgumentSemantic
    {
        None = -1,
        Assign = 0,
        Copy = 3,
        Retain = 1,
        Weak = 5,
        Strong = 1,
    }
}
