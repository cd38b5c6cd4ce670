// Stands in for Xamarin.Mac MediaLibrary.MLMediaGroup, MediaLibrary (macOS Photos library).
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
using AVFoundation;
using CoreServices;
using CoreText;
using CoreMedia;
using Security;
using MobileCoreServices;

namespace MediaLibrary
{
    public class MLMediaGroup : NSObject
    {
    public virtual string Name { get; internal set; }
    public virtual string Identifier { get; internal set; }
    public virtual MLMediaGroup[] ChildGroups { get; internal set; } = new MLMediaGroup[0];
    public virtual MLMediaObject[] MediaObjects { get; internal set; } = new MLMediaObject[0];
    public virtual NSDictionary Attributes { get; } = new NSDictionary();
    }
}
