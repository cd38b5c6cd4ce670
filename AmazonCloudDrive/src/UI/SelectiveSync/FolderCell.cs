using AppKit;
using Foundation;

namespace Amazon.CloudDrive.UI.SelectiveSync
{
    /// <summary>
    /// The "FolderCell" cell view the SelectiveSyncView nib holds in its outline's column: the
    /// folder's checkbox (a SelectiveSyncCheckBoxCell) and its name beside it, on the cell's outlets.
    /// </summary>
    [Register("FolderCell")]
    public class FolderCell : SelectiveSyncTableCellView
    {
        public FolderCell()
        {
            // The cell first: a new cell starts as a push button, so the switch type goes on it.
            CheckBox = new NSButton { Cell = new SelectiveSyncCheckBoxCell(new NSCoder()), Title = string.Empty };
            CheckBox.SetButtonType(NSButtonType.Switch);
            Label = new NSTextField
            {
                BackgroundColor = NSColor.Clear,
                Bordered = false,
                Editable = false,
                Selectable = false
            };

            AddSubview(CheckBox);
            AddSubview(Label);
        }
    }
}
