// Stands in for Xamarin.Mac AppKit.NSTableViewDelegate, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSTableViewDelegate : NSObject, INSTableViewDelegate
    {
        public NSTableViewDelegate() { }
        public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, nint row) => null;
        public virtual NSTableRowView CoreGetRowView(NSTableView tableView, nint row) => null;
        public virtual bool ShouldSelectRow(NSTableView tableView, nint row) => true;
        public virtual void SelectionDidChange(NSNotification notification) { }
        public virtual nfloat GetRowHeight(NSTableView tableView, nint row) => tableView.RowHeight;
        public virtual bool ShouldSelectTableColumn(NSTableView tableView, NSTableColumn tableColumn) => true;
        public virtual void DidAddRowView(NSTableView tableView, NSTableRowView rowView, nint row) { }
        public virtual void DidRemoveRowView(NSTableView tableView, NSTableRowView rowView, nint row) { }
    }
}
