/*
 * Connects the backup header view to the backup screen view model in both directions. A click on
 * add runs AddScheduledBackupCommand, and a click on pause/resume publishes a resume or pause
 * intent depending on whether scheduled backups are currently paused. State changes flow back to
 * the header: the pause/resume button is shown only while the aggregated transfer state includes
 * scheduled backups, and its title and enabled state follow the workers' global state and the
 * paused flag. Every subscription goes into one CompositeDisposable released on dispose, and all
 * handlers are observed on the main thread scheduler.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Intents;
using AppKit;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews;

public class BackupHeaderViewController : NSViewController
{
    private CompositeDisposable _scope;

    private readonly BackupScreenViewModel _viewModel;

    public BackupHeaderViewController(BackupScreenViewModel viewModel)
    {
        _ = Guard.NotNull(viewModel, nameof(viewModel));

        // View is set before WireEvents runs because every subscription reads it.
        View = new BackupHeaderView();
        base.View = View;
        _scope = new CompositeDisposable();

        _viewModel = viewModel;

        WireEvents();
    }

    public new BackupHeaderView View { get; }

    private void WireEvents()
    {
        View.AddBackupButtonClicked
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ => _viewModel.AddScheduledBackupCommand.Execute(null))
            .WithScope(_scope);

        View.PauseResumeButtonClicked
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                // The choice reads ScheduledBackupsPaused at click time rather than the button's
                // current title.
                if (_viewModel.GlobalBackupTransferState.ScheduledBackupsPaused)
                {
                    App.EventService.Publish(new ResumeAllBackupsIntent());
                }
                else
                {
                    App.EventService.Publish(new PauseAllBackupsIntent());
                }
            })
            .WithScope(_scope);

        // The button is visible only when the ScheduledBackups flag is set in the aggregated
        // transfer state; any state without it hides the button.
        _viewModel.GlobalBackupTransferState.ObservableForPropertyValue(state => state.AggregatedBackupTransferState)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe((AggregatedBackupTransferState transferState) =>
                View.ToggleButton(transferState.HasFlag(AggregatedBackupTransferState.ScheduledBackups)))
            .WithScope(_scope);

        // Both sources are reduced to Unit and merged, so a change in either one re-reads both
        // current values. For example, with the workers Paused the title is resume whatever the
        // flag says; otherwise a true flag gives resume and a false flag gives pause.
        _viewModel.WorkersStateMachine.ObservableForPropertyValue(wsm => wsm.GlobalState)
            .ToUnit()
            .Merge(_viewModel.GlobalBackupTransferState.ObservableForPropertyValue(state => state.ScheduledBackupsPaused)
                .ToUnit())
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                var state = _viewModel.WorkersStateMachine.GlobalState;
                var scheduledBackupsPaused = _viewModel.GlobalBackupTransferState.ScheduledBackupsPaused;
                if (state.HasFlag(AggregatedWorkerState.Paused))
                {
                    View.UpdateButtonText(Strings.clouddrive_desktop_backupscreen_resumeallbackups);
                }
                else
                {
                    View.UpdateButtonText(scheduledBackupsPaused
                        ? Strings.clouddrive_desktop_backupscreen_resumeallbackups
                        : Strings.clouddrive_desktop_backupscreen_pauseallbackups);
                }

                // The button is enabled only while the Running flag is set in the workers' global
                // state.
                View.EnableButton(state.HasFlag(AggregatedWorkerState.Running));
            })
            .WithScope(_scope);
    }

    /// <summary>
    /// The subscriptions are disposed before the view, so no later state change updates a disposed
    /// view.
    /// </summary>
    protected override void Dispose(bool disposing)
    {
        if (disposing)
        {
            _scope?.Dispose();
            View?.Dispose();
        }

        _scope = null;

        base.Dispose(disposing);
    }
}
