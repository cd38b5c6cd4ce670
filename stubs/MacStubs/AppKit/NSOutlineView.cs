// Stands in for Xamarin.Mac AppKit.NSOutlineView, AppKit (macOS UI framework): rows are the expanded items the data source gives.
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
        public virtual NSTableColumn OutlineTableColumn { get; set; }
        public virtual nfloat IndentationPerLevel { get; set; } = 16;
        public virtual bool AutoresizesOutlineColumn { get; set; }
        public virtual bool IsItemExpanded(NSObject item) => _expanded.Contains(item);
        public virtual bool IsExpandable(NSObject item) => OSource?.ItemExpandable(this, item) ?? false;
        public virtual void ExpandItem(NSObject item) { if (item != null) _expanded.Add(item); }
        public virtual void ExpandItem(NSObject item, bool expandChildren) => ExpandItem(item);
        public virtual void CollapseItem(NSObject item) => _expanded.Remove(item);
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
        public virtual NSObject ItemAtRow(nint row) => row >= 0 && row < Rows().Count ? Rows()[(int)row].Item : null;
        public virtual nint RowForItem(NSObject item) => Rows().FindIndex(r => Equals(r.Item, item));
        public virtual nint LevelForItem(NSObject item) => Rows().FirstOrDefault(r => Equals(r.Item, item)).Level;
        public virtual nint LevelForRow(nint row) => row >= 0 && row < Rows().Count ? Rows()[(int)row].Level : -1;
        public virtual NSObject GetParent(NSObject item) => Rows().FirstOrDefault(r => Equals(r.Item, item)).Parent;
        public virtual void ReloadItem(NSObject item) { }
        public virtual void ReloadItem(NSObject item, bool reloadChildren) { }
        public virtual nint GetChildrenCount(NSObject item) => OSource?.GetChildrenCount(this, item) ?? 0;
        public virtual NSObject GetChild(nint index, NSObject parent) => OSource?.GetChild(this, index, parent);
    }
}
