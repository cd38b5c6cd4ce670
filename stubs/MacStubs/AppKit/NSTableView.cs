// Stands in for Xamarin.Mac AppKit.NSTableView, AppKit (macOS UI framework): keeps columns and selection; rows come from the data source when asked (ReloadData, GetView).
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSTableView : NSControl
    {
        readonly List<NSTableColumn> _columns = new List<NSTableColumn>();
        readonly Dictionary<string, Type> _registered = new Dictionary<string, Type>();
        readonly Dictionary<(nint, NSTableColumn), NSView> _views = new Dictionary<(nint, NSTableColumn), NSView>();
        public NSTableView() { }
        public NSTableView(CGRect frameRect) : base(frameRect) { }
        public NSTableView(NSCoder coder) : base(coder) { }
        protected internal NSTableView(NativeHandle handle) : base(handle) { }
        public virtual NSTableColumn[] TableColumns() => _columns.ToArray();
        public virtual void AddColumn(NSTableColumn tableColumn) { _columns.Add(tableColumn); tableColumn.TableView = this; }
        public virtual void RemoveColumn(NSTableColumn tableColumn) => _columns.Remove(tableColumn);
        public virtual nint FindColumn(NSString identifier) => _columns.FindIndex(c => c.Identifier == identifier);
        public virtual NSTableColumn FindTableColumn(NSString identifier) => _columns.FirstOrDefault(c => c.Identifier == identifier);
        public virtual nint ColumnCount => _columns.Count;
        public virtual INSTableViewDataSource DataSource { get; set; }
        public virtual INSTableViewDelegate Delegate { get; set; }
        public virtual NSObject WeakDataSource { get => DataSource as NSObject; set => DataSource = value as INSTableViewDataSource; }
        public virtual NSObject WeakDelegate { get => Delegate as NSObject; set => Delegate = value as INSTableViewDelegate; }
        NSTableViewDataSource Source => DataSource as NSTableViewDataSource;
        NSTableViewDelegate Del => Delegate as NSTableViewDelegate;
        public virtual nint RowCount => Source?.GetRowCount(this) ?? 0;
        public virtual void ReloadData() { _views.Clear(); var rows = RowCount; if (SelectedRow >= rows) DeselectAll(null); }
        public virtual void ReloadData(NSIndexSet rowIndexes, NSIndexSet columnIndexes) => ReloadData();
        public virtual void NoteNumberOfRowsChanged() { }
        public virtual void BeginUpdates() { }
        public virtual void EndUpdates() { }
        public virtual void InsertRows(NSIndexSet indexes, NSTableViewAnimation animationOptions) => ReloadData();
        public virtual void RemoveRows(NSIndexSet indexes, NSTableViewAnimation animationOptions) => ReloadData();
        /// <summary>The view of a cell as the delegate makes it (kept until the next ReloadData).</summary>
        public virtual NSView GetView(nint column, nint row, bool makeIfNecessary)
        {
            var col = column >= 0 && column < _columns.Count ? _columns[(int)column] : null;
            if (_views.TryGetValue((row, col), out var v)) return v;
            if (!makeIfNecessary || row < 0 || row >= RowCount) return null;
            v = Del?.GetViewForItem(this, col, row);
            if (v != null) _views[(row, col)] = v;
            return v;
        }
        public virtual NSTableRowView GetRowView(nint row, bool makeIfNecessary) => Del?.CoreGetRowView(this, row) ?? (makeIfNecessary ? new NSTableRowView() : null);
        public virtual NSView MakeView(string identifier, NSObject owner) => _registered.TryGetValue(identifier ?? "", out var t) ? (NSView)Activator.CreateInstance(t) : null;
        public virtual void RegisterClassForView(Type itemClass, string identifier) => _registered[identifier] = itemClass;
        public virtual void RegisterNib(NSNib nib, string identifier) { }
        readonly SortedSet<nint> _selected = new SortedSet<nint>();
        public virtual nint SelectedRow => _selected.Count == 0 ? -1 : _selected.Min;
        public virtual nint SelectedRowCount => _selected.Count;
        public virtual NSIndexSet SelectedRows => NSIndexSet.FromArray(_selected.Select(i => (nuint)i).ToArray());
        public virtual nint SelectedColumn => -1;
        public virtual nint ClickedRow { get; set; } = -1;
        public virtual nint ClickedColumn { get; set; } = -1;
        public virtual bool IsRowSelected(nint row) => _selected.Contains(row);
        /// <summary>Selects the rows (the delegate may refuse a row), then tells the delegate the selection changed.</summary>
        public virtual void SelectRows(NSIndexSet indexes, bool byExtendingSelection)
        {
            if (!byExtendingSelection) _selected.Clear();
            foreach (var i in indexes) if (Del?.ShouldSelectRow(this, (nint)i) ?? true) _selected.Add((nint)i);
            Del?.SelectionDidChange(NSNotification.FromName("NSTableViewSelectionDidChangeNotification", this));
            SelectionDidChange?.Invoke(this, EventArgs.Empty);
        }
        public virtual void SelectRow(nint row, bool byExtendingSelection) => SelectRows(new NSIndexSet(row), byExtendingSelection);
        public virtual void DeselectRow(nint row) { _selected.Remove(row); SelectionDidChange?.Invoke(this, EventArgs.Empty); }
        public virtual void DeselectAll(NSObject sender) { _selected.Clear(); SelectionDidChange?.Invoke(this, EventArgs.Empty); }
        public virtual void SelectAll(NSObject sender) => SelectRows(NSIndexSet.FromNSRange(new NSRange(0, RowCount)), false);
        public event EventHandler SelectionDidChange;
        public event EventHandler DoubleClick;
        public virtual Selector DoubleAction { get; set; }
        /// <summary>What a double click on a row does.</summary>
        public virtual void PerformDoubleClick(nint row) { ClickedRow = row; DoubleClick?.Invoke(this, EventArgs.Empty); DoubleAction?.TryInvoke(Target, this); }
        public virtual bool AllowsMultipleSelection { get; set; }
        public virtual bool AllowsEmptySelection { get; set; } = true;
        public virtual bool AllowsColumnReordering { get; set; } = true;
        public virtual bool AllowsColumnResizing { get; set; } = true;
        public virtual bool AllowsColumnSelection { get; set; }
        public virtual bool AllowsTypeSelect { get; set; } = true;
        public virtual NSTableHeaderView HeaderView { get; set; } = new NSTableHeaderView();
        public virtual NSView CornerView { get; set; }
        public virtual nfloat RowHeight { get; set; } = 17;
        public virtual bool UsesAutomaticRowHeights { get; set; }
        public virtual CGSize IntercellSpacing { get; set; }
        public virtual NSColor BackgroundColor { get; set; }
        public virtual NSColor GridColor { get; set; }
        public virtual NSTableViewGridStyle GridStyleMask { get; set; }
        public virtual bool UsesAlternatingRowBackgroundColors { get; set; }
        public virtual NSTableViewSelectionHighlightStyle SelectionHighlightStyle { get; set; }
        public virtual NSTableViewColumnAutoresizingStyle ColumnAutoresizingStyle { get; set; }
        public virtual NSTableViewStyle Style { get; set; }
        public virtual NSTableViewRowSizeStyle RowSizeStyle { get; set; }
        public virtual bool FloatsGroupRows { get; set; }
        public virtual void SizeLastColumnToFit() { }
        public virtual void ScrollRowToVisible(nint row) { }
        public virtual void ScrollColumnToVisible(nint column) { }
        public virtual CGRect RectForRow(nint row) => new CGRect(0, row * RowHeight, Frame.Width, RowHeight);
        public virtual CGRect RectForColumn(nint column) => CGRect.Empty;
        public virtual CGRect GetCellFrame(nint column, nint row) => RectForRow(row);
        public virtual nint GetRow(CGPoint point) => RowHeight > 0 && point.Y >= 0 && point.Y < RowCount * RowHeight ? (nint)(point.Y / RowHeight) : -1;
        public virtual nint RowForView(NSView view) { foreach (var kv in _views) if (view != null && view.IsDescendantOf(kv.Value)) return kv.Key.Item1; return -1; }
        public virtual nint ColumnForView(NSView view) => 0;
        public virtual void NoteHeightOfRowsWithIndexesChanged(NSIndexSet indexSet) { }
        public virtual void SetDraggingSourceOperationMask(NSDragOperation mask, bool isLocal) { }
        public virtual void EnumerateAvailableRowViews(Action<NSTableRowView, nint> handler) { foreach (var row in _views.Keys.Select(k => k.Item1).Distinct()) handler(GetRowView(row, false), row); }
        public virtual NSSortDescriptor[] SortDescriptors { get; set; } = new NSSortDescriptor[0];
        public virtual NSTableColumn HighlightedTableColumn { get; set; }
    }
}
