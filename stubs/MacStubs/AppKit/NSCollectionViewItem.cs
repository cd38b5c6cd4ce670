// Stands in for Xamarin.Mac AppKit.NSCollectionViewItem, AppKit (macOS UI framework).
using System;
using Foundation;
using ObjCRuntime;

namespace AppKit
{
    public class NSCollectionViewItem : NSViewController
    {
        public NSCollectionViewItem() { }
        /// <summary>
        /// Ignores the nib name and bundle here, unlike AppKit, which loads the view from that nib.
        /// </summary>
        public NSCollectionViewItem(string nibNameOrNull, NSBundle nibBundleOrNull) { }
        public NSCollectionViewItem(NSCoder coder) { }
        protected internal NSCollectionViewItem(NativeHandle handle) : base(handle) { }
        public virtual NSCollectionView CollectionView { get; internal set; }
        public virtual bool Selected { get; set; }
        public virtual string Identifier { get; set; }
        public virtual NSImageView ImageView { get; set; }
        public virtual NSTextField TextField { get; set; }
        public virtual void PrepareForReuse() { }
    }
}
