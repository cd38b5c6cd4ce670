// Stands in for Xamarin.Mac AppKit.NSMatrix, AppKit (macOS UI framework): a grid of cells; in radio mode selecting one clears the others.
using System;
using System.Collections.Generic;
using System.Linq;
using ObjCRuntime;
using CoreGraphics;

namespace AppKit
{
    public class NSMatrix : NSControl
    {
        readonly List<NSCell> _cells = new List<NSCell>();
        public NSMatrix() { }
        public NSMatrix(CGRect frameRect) : base(frameRect) { }
        public NSMatrix(CGRect frameRect, NSMatrixMode aMode, NSCell aCell, nint rowsHigh, nint colsWide) : base(frameRect) { Mode = aMode; Rows = rowsHigh; Columns = colsWide; for (var i = 0; i < rowsHigh * colsWide; i++) _cells.Add(aCell is NSButtonCell ? new NSButtonCell() : new NSActionCell()); }
        protected internal NSMatrix(NativeHandle handle) : base(handle) { }
        public virtual NSMatrixMode Mode { get; set; }
        public virtual nint Rows { get; private set; }
        public virtual nint Columns { get; private set; }
        public virtual NSCell[] Cells => _cells.ToArray();
        public virtual CGSize CellSize { get; set; }
        public virtual CGSize IntercellSpacing { get; set; }
        public virtual bool AllowsEmptySelection { get; set; }
        public virtual NSCell CellAtRowColumn(nint row, nint column) => _cells.ElementAtOrDefault((int)(row * Columns + column));
        public virtual NSCell SelectedCell => _cells.FirstOrDefault(c => c.State == NSCellStateValue.On);
        public virtual nint SelectedRow => Columns == 0 ? -1 : _cells.FindIndex(c => c.State == NSCellStateValue.On) is var i && i >= 0 ? i / Columns : -1;
        public virtual nint SelectedColumn => Columns == 0 ? -1 : _cells.FindIndex(c => c.State == NSCellStateValue.On) is var i && i >= 0 ? i % Columns : -1;
        public virtual void SelectCell(nint row, nint column) { if (Mode == NSMatrixMode.Radio) foreach (var c in _cells) c.State = NSCellStateValue.Off; var cell = CellAtRowColumn(row, column); if (cell != null) cell.State = NSCellStateValue.On; }
        public virtual void SelectCellWithTag(nint tag) { var i = _cells.FindIndex(c => c.Tag == tag); if (i >= 0 && Columns > 0) SelectCell(i / Columns, i % Columns); }
        public virtual void AddRow() { for (var i = 0; i < Math.Max(1, (int)Columns); i++) _cells.Add(new NSButtonCell()); Rows++; if (Columns == 0) Columns = 1; }
        public virtual void SizeToCells() { }
        public NSCell this[nint row, nint column] => CellAtRowColumn(row, column);
        public virtual bool AutoRecalculatesCellSize { get; set; }
        public virtual bool AutosizesCells { get; set; }
        public virtual NSCell Prototype { get; set; }
        /// <summary>What a click on a cell does: selects it, raises the cell's Activated, then sends the matrix's action.</summary>
        public virtual void ClickCell(nint row, nint column) { SelectCell(row, column); (CellAtRowColumn(row, column) as NSButtonCell)?.RaiseActivated(); SendAction(Action, Target); }
    }
}
