// Stands in for Xamarin.Mac AppKit.NSCollectionViewFlowLayout, AppKit (macOS UI framework).
using System;
using CoreGraphics;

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
