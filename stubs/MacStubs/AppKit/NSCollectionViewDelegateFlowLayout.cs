// Stands in for Xamarin.Mac AppKit.NSCollectionViewDelegateFlowLayout, AppKit (macOS UI framework).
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
    public class NSCollectionViewDelegateFlowLayout : NSCollectionViewDelegate
    {
    public NSCollectionViewDelegateFlowLayout() { }
    public virtual nfloat MinimumLineSpacing(NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, nint section) => (collectionViewLayout as NSCollectionViewFlowLayout)?.MinimumLineSpacing ?? 10;
    public virtual nfloat MinimumInteritemSpacingForSection(NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, nint section) => (collectionViewLayout as NSCollectionViewFlowLayout)?.MinimumInteritemSpacing ?? 10;
    public virtual CGSize SizeForItem(NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, NSIndexPath indexPath) => (collectionViewLayout as NSCollectionViewFlowLayout)?.ItemSize ?? new CGSize(50, 50);
    public virtual NSEdgeInsets InsetForSection(NSCollectionView collectionView, NSCollectionViewLayout collectionViewLayout, nint section) => (collectionViewLayout as NSCollectionViewFlowLayout)?.SectionInset ?? default;
    }
}
