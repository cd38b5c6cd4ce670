// Stands in for Xamarin.Mac AppKit.NSCollectionViewLayout, AppKit (macOS UI framework).
using System;
using Foundation;
using CoreGraphics;

namespace AppKit
{
    public class NSCollectionViewLayout : NSObject
    {
        public NSCollectionViewLayout() { }
        public virtual NSCollectionView CollectionView { get; internal set; }
        public virtual void InvalidateLayout() { }
        public virtual CGSize CollectionViewContentSize => CGSize.Empty;
    }
}
