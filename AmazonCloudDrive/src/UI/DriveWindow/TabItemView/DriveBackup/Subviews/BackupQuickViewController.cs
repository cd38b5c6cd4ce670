/*
 * Sets up a view controller whose root view resizes with its container in both directions and
 * which creates and owns a BackupHeaderView.
 */
using AppKit;
using CoreGraphics;
using Foundation;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews;

public class BackupQuickViewController : NSViewController
{
    private NSView _backupHeaderTitleView;
    
    public BackupQuickViewController()
    {
        View = new NSView
        {
            AutoresizingMask = NSViewResizingMask.WidthSizable | NSViewResizingMask.HeightSizable
        };

        Initialize();
    }

    private void Initialize()
    {
        // Kept in a field so Dispose can release it.
        _backupHeaderTitleView = new BackupHeaderView();
    }

    private void AddBackupHeaderView()
    {
    }
    
    private void WireEvents()
    {
        
    }

    /// <summary>
    /// The header view is disposed only on explicit disposal, and the field is cleared either way.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _backupHeaderTitleView?.Dispose();
        }

        _backupHeaderTitleView = null;

        base.Dispose(disposing);
    }
}
