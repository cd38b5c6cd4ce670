// Stands in for Xamarin.Mac CoreText.CTFont, CoreText (macOS text): the app names the CoreText namespace without using a member of it; a font name and size.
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
using CoreMedia;
using Security;
using MobileCoreServices;

namespace CoreText
{
    public class CTFont
    {
    public CTFont(string name, nfloat size) { Name = name; Size = size; }
    public string Name { get; }
    public nfloat Size { get; }
    
    }
}
