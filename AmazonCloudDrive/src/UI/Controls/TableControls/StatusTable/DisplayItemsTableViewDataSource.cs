/*
 * Reports the row count for the transfer tables from a replaceable Data collection and never
 * returns less than one, so the empty case still gets a placeholder row: null or 0 items give 1
 * row, and 5 items give 5.
 */
using System;
using AppKit;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.Controls.TableControls.StatusTable
{
    public class DisplayItemsTableViewDataSource<TDisplayItem> : NSTableViewDataSource
        where TDisplayItem : IDisplayItem
    {
        public RangeObservableCollection<TDisplayItem> Data { get; set; }

        public override nint GetRowCount(NSTableView tableView)
        {
            if (tableView == null)
            {
                throw new ArgumentNullException(nameof(tableView));
            }

            return Math.Max(Data?.Count ?? 0, 1);
        }
    }
}
