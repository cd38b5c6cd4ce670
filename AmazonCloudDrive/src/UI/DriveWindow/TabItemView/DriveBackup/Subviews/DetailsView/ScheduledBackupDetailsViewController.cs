/*
 * Builds the details pane for a selected scheduled backup and keeps it bound to that backup's
 * items view model. The constructor picks the pane type from the EnableCXUploadSimplification flag
 * of a DriveWindowViewModel resolved through Splat, then calls WireEvents. WireEvents loads the
 * subviews and routes the pane's button streams to intents and view-model commands. It also
 * subscribes to view-model and stats property changes, so the table, display mode, navigation,
 * retry button and error banner refresh on the main thread. All bindings of one WireEvents call
 * share a CompositeDisposable that the next call replaces, and the banner's click binding has its
 * own, renewed on each error refresh.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Intents;
using AppKit;
using JetBrains.Annotations;
using ReactiveUI;
using Splat;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.DetailsView
{
    /// <summary>
    /// Controller for the selected scheduled backup: shows its files (the table view with the
    /// auto-upload toggle in the simplified flow, else the list/drill-down view), wires the buttons
    /// to intents and commands, and keeps table, navigation and banner in step with the view model.
    /// </summary>
    public class ScheduledBackupDetailsViewController : NSViewController
    {
        /// <summary>
        /// Holds every binding made by the latest WireEvents call; disposing it cuts the pane loose
        /// from the previously shown backup.
        /// </summary>
        [CanBeNull] private CompositeDisposable _subscriptions;
        /// <summary>
        /// Holds only the banner's click subscription, renewed by each RefreshErrors so a re-added
        /// banner never keeps an older handler attached.
        /// </summary>
        [CanBeNull] private CompositeDisposable _learnMoreScope;

        public ScheduledBackupDetailsViewController([NotNull] BackupItemsViewModel backupItemsViewModel)
        {
            if (backupItemsViewModel == null)
            {
                throw new ArgumentNullException(nameof(backupItemsViewModel));
            }

            // Checked here as well as in WireEvents so no view is created for a wrong selection.
            if (!(backupItemsViewModel.SelectedItem is ScheduledBackupItem))
            {
                throw new InvalidOperationException("Cannot create a scheduled backup details view without a scheduled backup selected");
            }

            // The locator may return null; comparing with true makes a missing view model or an
            // unset flag fall back to the list/drill-down view.
            var driveWindowViewModel = Locator.Current.GetService<DriveWindowViewModel>();
            base.View = driveWindowViewModel?.EnableCXUploadSimplification == true
                ? new ScheduledBackupDetailsTableView()
                : new ScheduledBackupDetailsView();
            // Set once from the view just assigned, so the typed property and
            // NSViewController.View always refer to the same instance.
            View = (BaseScheduledBackupDetailsView)base.View;

            WireEvents(backupItemsViewModel.ScheduledBackupItemsViewModel, backupItemsViewModel.SelectedItem);
        }

        [NotNull]
        public new BaseScheduledBackupDetailsView View { get; }

        /// <summary>
        /// Points the view at the given backup; earlier bindings are dropped, so the controller can
        /// be reused for another selection.
        /// </summary>
        public void WireEvents([NotNull] ScheduledBackupItemsViewModel viewModel, [NotNull] IBackupItem selectedItem)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            if (!(selectedItem is ScheduledBackupItem scheduledBackupItem))
            {
                throw new ArgumentException("A scheduled backup is expected", nameof(selectedItem));
            }

            _subscriptions?.Dispose();
            _subscriptions = new CompositeDisposable();
            var scope = _subscriptions;

            // Subviews are loaded before any button stream below is read; the button streams may
            // be null, and the null-conditional calls then skip that binding.
            View.LoadSubviews(viewModel);

            // Each retry click becomes a RetryErroredUploadsIntent carrying this backup's
            // ScheduleId.
            View.OnRetryFailedClicked?.ObserveOn(RxApp.MainThreadScheduler)
                .PublishIntent(() => new RetryErroredUploadsIntent(scheduledBackupItem.ScheduleId))
                .WithScope(scope);
            View.OnDrillDownButtonClicked?.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => viewModel.ChangeDisplayModeCommand.Execute(BackupItemsDisplayMode.DrillDown))
                .WithScope(scope);
            View.OnFlatListButtonClicked?.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => viewModel.ChangeDisplayModeCommand.Execute(BackupItemsDisplayMode.List))
                .WithScope(scope);

            // A change of either DisplayNodes or IsLoading redraws the whole table, and StartWith
            // draws it once at once instead of waiting for the first change.
            viewModel.ObservableForPropertyValue(x => x.DisplayNodes).ToUnit()
                .Merge(viewModel.ObservableForPropertyValue(x => x.IsLoading).ToUnit())
                .StartWith(System.Reactive.Unit.Default)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => View.RefreshTable(viewModel))
                .WithScope(scope);

            // Starting with the current mode makes the list/drill-down buttons match the view
            // model right after wiring.
            viewModel.ObservableForPropertyValue(x => x.DisplayMode)
                .StartWith(viewModel.DisplayMode)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(View.RefreshDrillDownMode)
                .WithScope(scope);

            viewModel.ObservableForPropertyValue(x => x.SelectedNode)
                .StartWith(viewModel.SelectedNode)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(node => View.RefreshNavigation(node, viewModel.NavigationCommand))
                .WithScope(scope);

            // State can be null; without stats RefreshErrors never runs, so the retry button and
            // banner stay as the view sets them up.
            var stats = scheduledBackupItem.State?.Stats;
            if (stats != null)
            {
                stats.ObservableForPropertyValue(x => x.FailedCount)
                    .StartWith(stats.FailedCount)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(failedCount => RefreshErrors(viewModel, failedCount))
                    .WithScope(scope);
            }

            // Only the simplified table view has the auto-upload toggle and header icons.
            if (View is ScheduledBackupDetailsTableView tableView)
            {
                tableView.RefreshHeaderIcons(scheduledBackupItem);
                tableView.SetAutoSaveToggleOn(scheduledBackupItem.Interval.Option == IntervalOption.Immediate);
                // Switching the toggle on asks for Immediate and switching it off asks for OneDay;
                // no other interval can be chosen from here.
                tableView.OnAutoUploadToggleClick
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .PublishIntent(isOn => new ChangeBackupIntervalOptionIntent
                    {
                        Item = scheduledBackupItem,
                        IntervalOption = isOn ? IntervalOption.Immediate : IntervalOption.OneDay
                    })
                    .WithScope(scope);
                // No StartWith, since the toggle and icons were just set from the current
                // interval; this keeps them right when the interval changes elsewhere.
                scheduledBackupItem.ObservableForPropertyValue(x => x.Interval.Option)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(option =>
                    {
                        tableView.SetAutoSaveToggleOn(option == IntervalOption.Immediate);
                        tableView.RefreshHeaderIcons(scheduledBackupItem);
                    })
                    .WithScope(scope);
            }
        }

        /// <summary>Retry is enabled with failures; the banner follows the view model's error count.</summary>
        private void RefreshErrors(ScheduledBackupItemsViewModel viewModel, long failedCount)
        {
            // Retry is enabled only with at least one failure, e.g. 3 failed gives enabled, 0
            // gives disabled.
            View.RefreshButtons(failedCount > 0);

            // Disposed on every call, even when the banner stays, so exactly one click handler
            // remains.
            _learnMoreScope?.Dispose();
            _learnMoreScope = new CompositeDisposable();
            if (viewModel.ErrorCount > 0)
            {
                View.AddErrorBanner(viewModel.ErrorBannerMessage);
                // Read after AddErrorBanner because the stream exists only while a banner is
                // shown.
                View.OnViewErrorsClicked?.ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(_ => viewModel.ShowBackupErrorWindowCommand.Execute(null))
                    .WithScope(_learnMoreScope);
                // Returning here keeps the banner that was just added from being removed below.
                return;
            }

            View.RemoveErrorBanner();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Subscriptions are disposed before the view so no later notification reaches a
                // disposed view.
                _subscriptions?.Dispose();
                _learnMoreScope?.Dispose();
                View?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
