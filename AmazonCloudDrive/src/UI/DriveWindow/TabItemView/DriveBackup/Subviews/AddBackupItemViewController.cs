/*
 * Hosts an AddBackupItemView and turns each of its clicks into a run of the backup screen's
 * AddScheduledBackupCommand on the main thread scheduler, holding that subscription until the
 * controller is disposed.
 */
using System;
using System.Reactive.Linq;
using AppKit;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Foundation;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews;

public class AddBackupItemViewController : NSViewController
{
    private readonly IDisposable _clickSubscription;

    public AddBackupItemViewController(BackupScreenViewModel backupScreenViewModel)
    {
        _ = Guard.NotNull(backupScreenViewModel, nameof(backupScreenViewModel));

        // The view is assigned through base.View first, and the typed View property below is then
        // filled from it.
        base.View = new AddBackupItemView();
        View = base.View as AddBackupItemView;

        _clickSubscription = View.OnClicked
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                backupScreenViewModel.AddScheduledBackupCommand.Execute(null);
            });
    }

    /// <summary>
    /// Hides NSViewController.View with a typed, read-only property that is fixed in the
    /// constructor.
    /// </summary>
    public new AddBackupItemView View { get; }

    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            // The subscription is disposed before the view, so a late click cannot reach a
            // disposed view.
            _clickSubscription?.Dispose();
            View?.Dispose();
        }
        base.Dispose(disposing);
    }
}
