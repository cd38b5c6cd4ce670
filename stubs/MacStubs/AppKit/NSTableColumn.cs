// Stands in for Xamarin.Mac AppKit.NSTableColumn, AppKit (macOS UI framework).
using System;
using Foundation;

namespace AppKit
{
    public class NSTableColumn : NSObject
    {
        public NSTableColumn() { }
        public NSTableColumn(string identifier) { Identifier = identifier; }
        public virtual string Identifier { get; set; }
        public virtual string Title { get => HeaderCell.StringValue; set => HeaderCell.StringValue = value; }
        public virtual NSTableHeaderCell HeaderCell { get; set; } = new NSTableHeaderCell();
        public virtual NSCell DataCell { get; set; } = new NSTextFieldCell();
        public virtual string HeaderToolTip { get; set; }
        public virtual nfloat Width { get; set; } = 100;
        public virtual nfloat MinWidth { get; set; } = 10;
        public virtual nfloat MaxWidth { get; set; } = 100000;
        public virtual bool Editable { get; set; } = true;
        public virtual bool Hidden { get; set; }
        public virtual NSTableColumnResizing ResizingMask { get; set; }
        public virtual NSSortDescriptor SortDescriptorPrototype { get; set; }
        public virtual NSTableView TableView { get; internal set; }
        public virtual void SizeToFit() { }
    }
}
