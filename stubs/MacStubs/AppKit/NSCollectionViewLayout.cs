// Stands in for Xamarin.Mac AppKit.NSCollectionViewLayout, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSCollectionViewLayout : NSObject
    {
        public NSCollectionViewLayout() { }
        public virtual NSCollectionView CollectionView { get; internal set; }
    }
}
