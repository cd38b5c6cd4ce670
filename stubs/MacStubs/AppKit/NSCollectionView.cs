// Stands in for Xamarin.Mac AppKit.NSCollectionView, AppKit (macOS UI framework): keeps its layout, data source and selection.
using System;
using System.Collections.Generic;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSCollectionView : NSView
    {
        readonly Dictionary<string, Type> _registered = new Dictionary<string, Type>();
        public NSCollectionView() { }
        public NSCollectionView(CGRect frameRect) : base(frameRect) { }
        public NSCollectionView(NSCoder coder) : base(coder) { }
        protected internal NSCollectionView(NativeHandle handle) : base(handle) { }
        public virtual NSCollectionViewLayout CollectionViewLayout { get; set; }
        public virtual INSCollectionViewDataSource DataSource { get; set; }
        public virtual INSCollectionViewDelegate Delegate { get; set; }
        public virtual NSObject WeakDataSource { get => DataSource as NSObject; set => DataSource = value as INSCollectionViewDataSource; }
        public virtual NSObject WeakDelegate { get => Delegate as NSObject; set => Delegate = value as INSCollectionViewDelegate; }
        public virtual bool Selectable { get; set; }
        public virtual bool AllowsMultipleSelection { get; set; }
        public virtual bool AllowsEmptySelection { get; set; } = true;
        public virtual NSColor[] BackgroundColors { get; set; }
        public virtual NSView BackgroundView { get; set; }
        public virtual NSSet SelectionIndexPaths { get; set; } = new NSSet();
        public virtual NSIndexSet SelectionIndexes { get; set; } = new NSIndexSet();
        NSCollectionViewDataSource Source => DataSource as NSCollectionViewDataSource;
        public virtual nint NumberOfSections => Source?.GetNumberOfSections(this) ?? 1;
        public virtual nint GetNumberOfItems(nint section) => Source?.GetNumberofItems(this, section) ?? 0;
        public virtual void ReloadData() { }
        public virtual void ReloadItems(NSSet indexPaths) { }
        public virtual void RegisterClassForItem(Type itemClass, string identifier) => _registered[identifier] = itemClass;
        public virtual NSCollectionViewItem MakeItem(string identifier, NSIndexPath indexPath) => _registered.TryGetValue(identifier ?? "", out var t) ? (NSCollectionViewItem)Activator.CreateInstance(t) : new NSCollectionViewItem();
        public virtual NSCollectionViewItem GetItem(NSIndexPath indexPath) => Source?.GetItem(this, indexPath);
        public virtual NSCollectionViewItem ItemAtIndexPath(NSIndexPath indexPath) => GetItem(indexPath);
        public virtual void ScrollToItems(NSSet indexPaths, NSCollectionViewScrollPosition scrollPosition) { }
        public virtual void SelectItems(NSSet indexPaths, NSCollectionViewScrollPosition scrollPosition) => SelectionIndexPaths = indexPaths;
        public virtual void DeselectItems(NSSet indexPaths) => SelectionIndexPaths = new NSSet();
        public virtual void DeselectAll(NSObject sender) => SelectionIndexPaths = new NSSet();
        public virtual NSIndexPath GetIndexPath(NSCollectionViewItem item) => null;
        public virtual NSIndexPath GetIndexPath(CGPoint point) => null;
        public virtual NSCollectionViewItem GetItem(nint index) => GetItem(NSIndexPath.FromItemSection(index, 0));
    }
}
