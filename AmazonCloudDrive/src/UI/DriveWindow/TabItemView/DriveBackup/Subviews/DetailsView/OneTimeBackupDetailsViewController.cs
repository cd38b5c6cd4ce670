/*
 * Hosts a OneTimeBackupDetailsView for the selected one-time backup item and keeps it in sync with
 * that item. The constructor checks that the selection is a OneTimeBackupItem, loads the view,
 * then wires button clicks to intents and a command. Changes in the item's queued, in-progress,
 * completed, canceled and failed counts recompute which buttons are enabled and show or hide the
 * error banner. A change in the transfer-loading flag toggles the spinner. All subscriptions are
 * disposed together with the controller.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using Foundation;
using JetBrains.Annotations;
using ReactiveUI;
using Splat;

using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.Helpers;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.DetailsView
{
    public class OneTimeBackupDetailsViewController : NSViewController
    {
        /// <summary>
        /// Hides the base View property to give typed access to the same view object that is
        /// assigned to base.View in the constructor.
        /// </summary>
        [NotNull]
        public new OneTimeBackupDetailsView View { get; }

        [NotNull]
        private readonly IDisposable _subscriptions;

        /// <summary>
        /// Holds only the banner's View Errors subscription. It is replaced on every stats change,
        /// so at most one such subscription is live at a time.
        /// </summary>
        [CanBeNull]
        private CompositeDisposable _learnMoreScope;

        public OneTimeBackupDetailsViewController([NotNull] BackupItemsViewModel backupItemsViewModel)
        {
            if (backupItemsViewModel == null)
            {
                throw new ArgumentNullException(nameof(backupItemsViewModel));
            }

            // Both checks throw before any view is created, so a wrong or missing selection leaves
            // nothing half-built.
            if (backupItemsViewModel.SelectedItem == null)
            {
                throw new InvalidOperationException("Cannot create a details view without an item selected");
            }

            var selectedOneTimeBackupItem = backupItemsViewModel.SelectedItem as OneTimeBackupItem;
            if (selectedOneTimeBackupItem == null)
            {
                throw new InvalidOperationException("Cannot create a one-time backup details view with the " +
                                                    "type of backupItem selected");
            }

            base.View = new OneTimeBackupDetailsView();
            View = base.View as OneTimeBackupDetailsView;
            View.Load(backupItemsViewModel.OneTimeBackupItemsViewModel);

            var driveWindowViewModel = Locator.Current.GetService<DriveWindowViewModel>();
            // Matches the footer's transparent background that the view picks under the same flag.
            if (driveWindowViewModel.EnableCXUploadSimplification)
            {
                View.SetBackgroundColor(NSColor.Clear);
            }

            _subscriptions = WireEvents(backupItemsViewModel, selectedOneTimeBackupItem);
        }

        [NotNull]
        private IDisposable WireEvents([NotNull] BackupItemsViewModel backupItemsViewModel,
                                      [NotNull] OneTimeBackupItem selectedOneTimeBackupItem)
        {
            var compositeDisposable = new CompositeDisposable();

            // Retry publishes an intent carrying the selected item's ScheduleId, while Clear
            // History publishes one with no argument.
            View.OnRetryFailedClick?.ObserveOn(RxApp.MainThreadScheduler)
                .PublishIntent(() => new RetryErroredUploadsIntent(selectedOneTimeBackupItem.ScheduleId))
                .WithScope(compositeDisposable);

            View.OnClearHistoryClick?.ObserveOn(RxApp.MainThreadScheduler)
                .PublishIntent(() => new ClearCompletedUploadsIntent())
                .WithScope(compositeDisposable);

            // A new cancel command is created on each click and run with no parameter; if none can
            // be created, nothing happens.
            View.OnCancelClick?.ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ =>
            {
                var cancelManualUploadsCommand = UIExtensions.CreateCommand<CancelManualUploadsCommand>();
                cancelManualUploadsCommand?.Execute(null);
            }).WithScope(compositeDisposable);

            var selectedOneTimeBackupItemStats = selectedOneTimeBackupItem.State.Stats;
            // Any of the five counts changing re-runs the block below. Each run rereads all five
            // counts rather than relying on the value that changed.
            Observable.Merge(new[]
                {
                    selectedOneTimeBackupItemStats.ObservableForPropertyValue(x => x.QueuedCount),
                    selectedOneTimeBackupItemStats.ObservableForPropertyValue(x => x.InProgressCount),
                    selectedOneTimeBackupItemStats.ObservableForPropertyValue(x => x.CompletedCount),
                    selectedOneTimeBackupItemStats.ObservableForPropertyValue(x => x.CanceledCount),
                    selectedOneTimeBackupItemStats.ObservableForPropertyValue(x => x.FailedCount)
                })
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {

                    // For example, queued 0, in progress 2, failed 0 and completed 3 enables
                    // Cancel and Clear History and disables Retry.
                    var enableCancelButton = selectedOneTimeBackupItemStats.QueuedCount +
                                             selectedOneTimeBackupItemStats.InProgressCount > 0;
                    var enableRetryFailedButton = selectedOneTimeBackupItemStats.FailedCount > 0;
                    var enableClearHistoryButton = selectedOneTimeBackupItemStats.CompletedCount +
                                                   selectedOneTimeBackupItemStats.CanceledCount +
                                                   selectedOneTimeBackupItemStats.FailedCount > 0;

                    View.RefreshButtons(enableRetryFailedButton,
                                        enableCancelButton,
                                        enableClearHistoryButton);

                    // The previous View Errors subscription is dropped before a new one may be
                    // made, so clicks are not handled twice after repeated updates.
                    _learnMoreScope?.Dispose();
                    _learnMoreScope = new CompositeDisposable();
                    var oneTimeBackupVm = backupItemsViewModel.OneTimeBackupItemsViewModel;
                    // The banner depends on the items view model's ErrorCount, not on the stats'
                    // FailedCount used for the buttons.
                    var errorCount = oneTimeBackupVm.ErrorCount;
                    if (errorCount > 0)
                    {
                        View.AddErrorBanner(oneTimeBackupVm.ErrorBannerMessage);

                        // This subscribes only after AddErrorBanner, because OnViewErrorsClicked
                        // is null until a banner exists.
                        View.OnViewErrorsClicked?.ObserveOn(RxApp.MainThreadScheduler).Subscribe(unit =>
                        {
                            oneTimeBackupVm.ShowBackupErrorWindowCommand.Execute(null);
                        }).WithScope(_learnMoreScope);
                        return;
                    }

                    View.RemoveErrorBanner();

                }).WithScope(compositeDisposable);

            // Every change in TransferItemsLoading starts or stops the view's spinner on the main
            // thread.
            backupItemsViewModel.OneTimeBackupItemsViewModel.ObservableForPropertyValue(x => x.TransferItemsLoading)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(View.RefreshLoading)
                .WithScope(compositeDisposable);

            return compositeDisposable;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _subscriptions?.Dispose();
                _learnMoreScope?.Dispose();
                View?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
