// Stands in for Xamarin.Mac AppKit.NSCollectionViewItem, AppKit (macOS UI framework).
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
    public class NSCollectionViewItem : NSViewController
    {
    public NSCollectionViewItem() { }
    public NSCollectionViewItem(string nibNameOrNull, NSBundle nibBundleOrNull) { }
    public NSCollectionViewItem(NSCoder coder) { }
    protected internal NSCollectionViewItem(NativeHandle handle) : base(handle) { }
    public virtual NSCollectionView CollectionView { get; internal set; }
    public virtual bool Selected { get; set; }
    public virtual NSImageView ImageView { get; set; }
    public virtual NSTextField TextField { get; set; }
    public virtual NSCollectionViewItemHighlightState HighlightState { get; set; }
    public virtual void PrepareForReuse() { }
    }
}
