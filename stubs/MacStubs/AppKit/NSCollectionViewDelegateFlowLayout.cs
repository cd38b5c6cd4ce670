// Stands in for Xamarin.Mac AppKit.NSCollectionViewDelegateFlowLayout, AppKit (macOS UI framework).
using System;
using Foundation;
using CoreGraphics;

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
