// Stands in for Xamarin.Mac AppKit.NSComboBox, AppKit (macOS UI framework): keeps its list (or asks its data source) and the selected index.
using System;
using System.Collections.Generic;
using System.Linq;
using Foundation;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSComboBox : NSTextField
    {
        readonly List<NSObject> _values = new List<NSObject>();
        public NSComboBox() { }
        public NSComboBox(CGRect frameRect) : base(frameRect) { }
        protected internal NSComboBox(NativeHandle handle) : base(handle) { }
        public virtual bool UsesDataSource { get; set; }
        public virtual INSComboBoxDataSource DataSource { get; set; }
        public virtual bool Completes { get; set; }
        public virtual bool HasVerticalScroller { get; set; }
        public virtual nint VisibleItems { get; set; } = 5;
        public virtual nfloat ItemHeight { get; set; }
        public virtual nint Count => UsesDataSource ? ((DataSource as NSComboBoxDataSource)?.ItemCount(this) ?? 0) : _values.Count;
        public virtual NSObject[] Values => _values.ToArray();
        public virtual void Add(NSObject obj) => _values.Add(obj);
        public virtual void Add(NSObject[] items) => _values.AddRange(items);
        public virtual void RemoveAll() => _values.Clear();
        public virtual void RemoveAt(nint index) => _values.RemoveAt((int)index);
        public virtual NSObject GetItemObject(nint index) => UsesDataSource ? (DataSource as NSComboBoxDataSource)?.ObjectValueForItem(this, index) : _values[(int)index];
        nint _selected = -1;
        public virtual nint SelectedIndex => _selected;
        public virtual NSObject SelectedValue => _selected >= 0 ? GetItemObject(_selected) : null;
        public virtual void SelectItem(nint index) { _selected = index; StringValue = GetItemObject(index)?.ToString() ?? ""; SelectionChanged?.Invoke(this, EventArgs.Empty); }
        public virtual void DeselectItem(nint index) { if (_selected == index) _selected = -1; }
        public virtual void ReloadData() { }
        public virtual void NoteNumberOfItemsChanged() { }
        public event EventHandler SelectionChanged;
    }
}
