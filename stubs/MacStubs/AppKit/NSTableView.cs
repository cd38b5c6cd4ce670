// Stands in for Xamarin.Mac AppKit.NSTableView, AppKit (macOS UI framework): keeps columns and selection; rows come from the data source when asked (ReloadData, GetView), their views kept inside the table; MakeView makes the view the nib holds under an identifier (the project's view class registered under it); a data source or delegate answers through its class's methods or its [Export]-ed selectors, as AppKit asks.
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
        readonly Dictionary<(nint, NSTableColumn), NSView> _views = new Dictionary<(nint, NSTableColumn), NSView>();
        public NSTableView() { }
        public NSTableView(CGRect frameRect) : base(frameRect) { }
        public NSTableView(NSCoder coder) : base(coder) { }
        protected internal NSTableView(NativeHandle handle) : base(handle) { }
        public virtual void AddColumn(NSTableColumn tableColumn) { _columns.Add(tableColumn); tableColumn.TableView = this; }
        public virtual nint ColumnCount => _columns.Count;
        public virtual INSTableViewDataSource DataSource { get; set; }
        public virtual INSTableViewDelegate Delegate { get; set; }
        public virtual NSObject WeakDataSource { get => DataSource as NSObject; set => DataSource = value as INSTableViewDataSource; }
        public virtual NSObject WeakDelegate { get => Delegate as NSObject; set => Delegate = value as INSTableViewDelegate; }
        NSTableViewDataSource Source => DataSource as NSTableViewDataSource;
        NSTableViewDelegate Del => Delegate as NSTableViewDelegate;
        public virtual nint RowCount => Source != null ? Source.GetRowCount(this) : Ask(DataSource, "numberOfRowsInTableView:", (nint)0, this);
        /// <summary>What an object that is no data source or delegate class answers through the [Export]-ed selector (fallback when it has none).</summary>
        protected static T Ask<T>(object target, string selector, T fallback, params object[] args) => new Selector(selector).TryInvoke(target, out var result, args) && result is T answer ? answer : fallback;
        public virtual void ReloadData() { foreach (var old in _views.Values) old.RemoveFromSuperview(); _views.Clear(); var rows = RowCount; if (SelectedRow >= rows) DeselectAll(null); }
        public virtual void ReloadData(NSIndexSet rowIndexes, NSIndexSet columnIndexes) => ReloadData();
        /// <summary>The view of a cell as the delegate makes it, inside the table as AppKit shows it (kept until the next ReloadData).</summary>
        public virtual NSView GetView(nint column, nint row, bool makeIfNecessary)
        {
            var col = column >= 0 && column < _columns.Count ? _columns[(int)column] : null;
            if (_views.TryGetValue((row, col), out var v)) return v;
            if (!makeIfNecessary || row < 0 || row >= RowCount) return null;
            v = ViewForRow(col, row);
            if (v != null) { _views[(row, col)] = v; AddSubview(v); }
            return v;
        }
        /// <summary>What the delegate answers for the view of a cell.</summary>
        protected virtual NSView ViewForRow(NSTableColumn column, nint row) => Del != null ? Del.GetViewForItem(this, column, row) : Ask<NSView>(Delegate, "tableView:viewForTableColumn:row:", null, this, column, row);
        static readonly System.Collections.Concurrent.ConcurrentDictionary<string, Type> NibViews = new System.Collections.Concurrent.ConcurrentDictionary<string, Type>();
        /// <summary>A new view of that identifier as the table's nib holds it: the project's view class registered under that name (null when there is none).</summary>
        public virtual NSView MakeView(string identifier, NSObject owner)
        {
            var type = identifier == null ? null : NibViews.GetOrAdd(identifier, id => NSStoryboard.Registered(typeof(NSView), n => n == id).FirstOrDefault(x => x.GetConstructor(Type.EmptyTypes) != null));
            var view = type == null ? null : (NSView)Activator.CreateInstance(type);
            if (view != null) view.Identifier = identifier;
            return view;
        }
        readonly SortedSet<nint> _selected = new SortedSet<nint>();
        public virtual nint SelectedRow => _selected.Count == 0 ? -1 : _selected.Min;
        public virtual nint SelectedColumn => -1;
        public virtual nint ClickedRow { get; set; } = -1;
        public virtual nint ClickedColumn { get; set; } = -1;
        /// <summary>What a click on a row does: the delegate may refuse it; else it becomes the selection, then the action is sent.</summary>
        public virtual void PerformClickOnRow(nint row)
        {
            ClickedRow = row;
            if (row >= 0 && row < RowCount && (Del != null ? Del.ShouldSelectRow(this, row) : Ask(Delegate, "tableView:shouldSelectRow:", true, this, row))) SelectRow(row, false);
            SendAction(Action, Target);
        }
        /// <summary>Selects the rows as code does (the delegate is not asked), then tells the delegate the selection changed.</summary>
        public virtual void SelectRows(NSIndexSet indexes, bool byExtendingSelection)
        {
            if (!byExtendingSelection) _selected.Clear();
            foreach (var i in indexes) _selected.Add((nint)i);
            var changed = NSNotification.FromName("NSTableViewSelectionDidChangeNotification", this);
            if (Del != null) Del.SelectionDidChange(changed); else new Selector("tableViewSelectionDidChange:").TryInvoke(Delegate, changed);
            SelectionDidChange?.Invoke(this, EventArgs.Empty);
        }
        public virtual void SelectRow(nint row, bool byExtendingSelection) => SelectRows(new NSIndexSet(row), byExtendingSelection);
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
        public virtual NSTableHeaderView HeaderView { get; set; } = new NSTableHeaderView();
        public virtual nfloat RowHeight { get; set; } = 17;
        public virtual CGSize IntercellSpacing { get; set; }
        public virtual NSColor BackgroundColor { get; set; }
        public virtual NSColor GridColor { get; set; }
        public virtual NSTableViewSelectionHighlightStyle SelectionHighlightStyle { get; set; }
        public virtual NSTableViewColumnAutoresizingStyle ColumnAutoresizingStyle { get; set; }
        public virtual NSTableViewStyle Style { get; set; }
        public virtual void SizeLastColumnToFit() { }
        public virtual NSSortDescriptor[] SortDescriptors { get; set; } = new NSSortDescriptor[0];
    }
}
