// Stands in for Xamarin.Mac AppKit.NSCollectionViewFlowLayout, AppKit (macOS UI framework).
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
    public class NSCollectionViewFlowLayout : NSCollectionViewLayout
    {
    public NSCollectionViewFlowLayout() { }
    public virtual CGSize ItemSize { get; set; } = new CGSize(50, 50);
    public virtual CGSize EstimatedItemSize { get; set; }
    public virtual nfloat MinimumInteritemSpacing { get; set; } = 10;
    public virtual nfloat MinimumLineSpacing { get; set; } = 10;
    public virtual NSEdgeInsets SectionInset { get; set; }
    public virtual CGSize HeaderReferenceSize { get; set; }
    public virtual CGSize FooterReferenceSize { get; set; }
    public virtual NSCollectionViewScrollDirection ScrollDirection { get; set; }
    }
}
