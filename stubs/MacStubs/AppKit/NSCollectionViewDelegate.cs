// Stands in for Xamarin.Mac AppKit.NSCollectionViewDelegate, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSCollectionViewDelegate : NSObject, INSCollectionViewDelegate
    {
        public NSCollectionViewDelegate() { }
        public virtual void ItemsSelected(NSCollectionView collectionView, NSSet indexPaths) { }
        public virtual void ItemsDeselected(NSCollectionView collectionView, NSSet indexPaths) { }
    }
}
