// Stands in for Xamarin.Mac AppKit.NSOutlineView, AppKit (macOS UI framework): rows are the expanded items the data source gives, each row's view the delegate's (outlineView:viewForTableColumn:item:); an item expands when the data source says it can and the delegate's outlineView:shouldExpandItem: lets it.
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSOutlineView : NSTableView
    {
        readonly HashSet<NSObject> _expanded = new HashSet<NSObject>();
        public NSOutlineView() { }
        public NSOutlineView(CGRect frameRect) : base(frameRect) { }
        public NSOutlineView(NSCoder coder) : base(coder) { }
        protected internal NSOutlineView(NativeHandle handle) : base(handle) { }
        public new virtual INSOutlineViewDataSource DataSource { get; set; }
        public new virtual INSOutlineViewDelegate Delegate { get; set; }
        NSOutlineViewDataSource OSource => DataSource as NSOutlineViewDataSource;
        /// <summary>Shows the item's children as rows below it (the rows after it move down, so their views are made again).</summary>
        public virtual void ExpandItem(NSObject item)
        {
            if (item != null && OSource != null && OSource.ItemExpandable(this, item) && Ask(Delegate, "outlineView:shouldExpandItem:", true, this, item) && _expanded.Add(item)) ReloadData();
        }
        public virtual void ExpandItem(NSObject item, bool expandChildren) => ExpandItem(item);
        public virtual void CollapseItem(NSObject item) { if (_expanded.Remove(item)) ReloadData(); }
        public virtual void CollapseItem(NSObject item, bool collapseChildren) => CollapseItem(item);
        List<(NSObject Item, nint Level, NSObject Parent)> Rows()
        {
            var rows = new List<(NSObject, nint, NSObject)>();
            void Add(NSObject parent, nint level)
            {
                var count = OSource?.GetChildrenCount(this, parent) ?? 0;
                for (nint i = 0; i < count; i++)
                {
                    var child = OSource.GetChild(this, i, parent);
                    rows.Add((child, level, parent));
                    if (_expanded.Contains(child)) Add(child, level + 1);
                }
            }
            Add(null, 0);
            return rows;
        }
        public override nint RowCount => Rows().Count;
        protected override NSView ViewForRow(NSTableColumn column, nint row) => Ask<NSView>(Delegate, "outlineView:viewForTableColumn:item:", null, this, column, Rows()[(int)row].Item);
        public virtual NSObject GetParent(NSObject item) => Rows().FirstOrDefault(r => Equals(r.Item, item)).Parent;
        public virtual void ReloadItem(NSObject item) { }
        public virtual void ReloadItem(NSObject item, bool reloadChildren) { }
        public virtual nint GetChildrenCount(NSObject item) => OSource?.GetChildrenCount(this, item) ?? 0;
        public virtual NSObject GetChild(nint index, NSObject parent) => OSource?.GetChild(this, index, parent);
    }
}
