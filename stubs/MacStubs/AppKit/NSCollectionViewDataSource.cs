// Stands in for Xamarin.Mac AppKit.NSCollectionViewDataSource, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSCollectionViewDataSource : NSObject, INSCollectionViewDataSource
    {
        public NSCollectionViewDataSource() { }
        public virtual nint GetNumberofItems(NSCollectionView collectionView, nint section) => 0;
        public virtual NSCollectionViewItem GetItem(NSCollectionView collectionView, NSIndexPath indexPath) => null;
        public virtual nint GetNumberOfSections(NSCollectionView collectionView) => 1;
    }
}
