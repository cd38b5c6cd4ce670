// Stands in for Xamarin.Mac AppKit.NSTabView, AppKit (macOS UI framework): keeps its items and which one is selected.
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSTabView : NSView
    {
        readonly List<NSTabViewItem> _items = new List<NSTabViewItem>();
        public NSTabView() { }
        public NSTabView(CGRect frameRect) : base(frameRect) { }
        protected internal NSTabView(NativeHandle handle) : base(handle) { }
        public virtual NSTabViewItem[] Items => _items.ToArray();
        public virtual nint Count => _items.Count;
        public virtual NSTabViewType TabViewType { get; set; }
        public virtual bool DrawsBackground { get; set; }
        public virtual NSTabViewItem Selected { get; private set; }
        public virtual INSTabViewDelegate Delegate { get; set; }
        public virtual void Add(NSTabViewItem tabViewItem) { _items.Add(tabViewItem); tabViewItem.TabView = this; if (Selected == null) Select(tabViewItem); }
        public virtual void Insert(NSTabViewItem tabViewItem, nint index) { _items.Insert((int)index, tabViewItem); tabViewItem.TabView = this; if (Selected == null) Select(tabViewItem); }
        public virtual void Remove(NSTabViewItem tabViewItem) { _items.Remove(tabViewItem); if (Selected == tabViewItem) Select(_items.FirstOrDefault()); }
        public virtual void Select(NSTabViewItem tabViewItem)
        {
            if (tabViewItem == null || tabViewItem == Selected) { Selected = tabViewItem ?? Selected; return; }
            Selected?.View?.RemoveFromSuperview();
            Selected = tabViewItem;
            if (tabViewItem.View != null) AddSubview(tabViewItem.View);
            (Delegate as NSTabViewDelegate)?.DidSelect(this, tabViewItem);
        }
        public virtual void SelectAt(nint index) => Select(_items[(int)index]);
        public virtual void SelectFirst(NSObject sender) => Select(_items.FirstOrDefault());
        public virtual void SelectLast(NSObject sender) => Select(_items.LastOrDefault());
        public virtual void SelectNext(NSObject sender) => Select(_items.ElementAtOrDefault(_items.IndexOf(Selected) + 1) ?? Selected);
        public virtual void SelectPrevious(NSObject sender) => Select(_items.ElementAtOrDefault(_items.IndexOf(Selected) - 1) ?? Selected);
        public virtual void Select(NSObject identifier) => Select(_items.FirstOrDefault(i => Equals(i.Identifier, identifier)));
        public virtual nint IndexOf(NSTabViewItem tabViewItem) => _items.IndexOf(tabViewItem);
        public virtual nint IndexOf(NSObject identifier) => _items.FindIndex(i => Equals(i.Identifier, identifier));
        public virtual NSTabViewItem Item(nint index) => _items[(int)index];
    }
}
