/*
 * Builds a DriveMainView from the window's view model and, in WireEvents, links view-model
 * property changes to view updates and view click streams to commands or published intents. Every
 * one of these subscriptions is moved onto the main thread scheduler and collected in one
 * CompositeDisposable, which Dispose releases. Footer pause/resume state and the three banners'
 * visibility are recomputed from several view models whenever any of their inputs changes. The
 * controller also presents modal, lite modal and overlay content as sheets on the view's window,
 * with a window-close observer per kind that blocks a second sheet of that kind while one is open.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services.LiteModalWindow;
using Amazon.CloudDrive.Services.ModalWindow;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.LiteModalWindow;
using Amazon.CloudDrive.UI.LseBanner;
using Amazon.CloudDrive.UI.ModalWindow;
using Amazon.CloudDrive.UI.SyncDeprecationBanner;
using Amazon.CloudDrive.UI.SyncToBackupMigrationBanner;
using AppKit;
using ReactiveUI;

using Foundation;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView
{
    public class DriveMainViewController : NSViewController
    {
        /// <summary>
        /// Holds every subscription made in WireEvents; disposing it stops all view-model-to-view
        /// updates at once.
        /// </summary>
        private readonly IDisposable _subscriptions;

        /// <summary>
        /// Typed alias of base.View, captured once in the constructor, so replacing base.View later
        /// would not update it.
        /// </summary>
        public DriveMainView View { get; }

        public DriveMainViewController(DriveWindowViewModel viewModel)
        {
            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            // base.View must be set before View is read, and WireEvents dereferences View, so this
            // order is required.
            base.View = new DriveMainView(viewModel);
            View = base.View as DriveMainView;
            _subscriptions = WireEvents(viewModel);
        }

        private IDisposable WireEvents(DriveWindowViewModel viewModel)
        {
            var subscriptions = new CompositeDisposable();

            // Each tab change selects the matching screen in the view.
            viewModel.ObservableForPropertyValue(v => v.ActiveTab)
                     .ObserveOn(RxApp.MainThreadScheduler)
                     .Subscribe(View.SelectScreen)
                     .WithScope(subscriptions);

            // Passes two flags: whether the aggregated state is non-zero, and whether it equals
            // Paused exactly, an exact comparison unlike the HasFlag checks used for the footer
            // below.
            viewModel.AppStatus.WorkersStateMachine.ObservableForPropertyValue(x => x.GlobalState)
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(currentGlobalState => View.RefreshPauseResume(currentGlobalState != 0,
                        currentGlobalState == AggregatedWorkerState.Paused))
                    .WithScope(subscriptions);

            // The click stream carries true to pause and false to resume; with the
            // null-conditional call, a missing command makes the click do nothing.
            View.OnPauseResumeClick
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(pause =>
                {
                    if (pause)
                    {
                        viewModel.TransfersPauseCommand?.Execute(null);
                    }
                    else
                    {
                        viewModel.TransfersResumeCommand?.Execute(null);
                    }
                })
                .WithScope(subscriptions);

            // The direction is chosen from the current ScheduledBackupsPaused value rather than
            // from the click, so each click publishes the opposite intent.
            View.OnFooterPauseResumeClick.ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ =>
                {
                    if (viewModel.GlobalBackupTransferState.ScheduledBackupsPaused)
                    {
                        App.EventService.Publish(new ResumeAllBackupsIntent());
                    }
                    else
                    {
                        App.EventService.Publish(new PauseAllBackupsIntent());
                    }
                })
                .WithScope(subscriptions);

            // ToUnit drops the values so the two streams can merge; the handler rereads the
            // current state, so a change to either input recomputes the whole footer.
            viewModel.AppStatus.WorkersStateMachine.ObservableForPropertyValue(wsm => wsm.GlobalState).ToUnit()
                     .Merge(viewModel.GlobalBackupTransferState.ObservableForPropertyValue(state => state.ScheduledBackupsPaused).ToUnit())
                     .ObserveOn(RxApp.MainThreadScheduler)
                     .Subscribe(_ =>
                     {
                         var currentGlobalState = viewModel.AppStatus.WorkersStateMachine.GlobalState;
                         var transferState = viewModel.GlobalBackupTransferState;

                         // Show Pause if: workers are paused OR backups are paused
                         var pauseButtonState = currentGlobalState.HasFlag(AggregatedWorkerState.Paused)
                                               || transferState.ScheduledBackupsPaused;

                         // The footer button is enabled only while the Running flag is set,
                         // whatever the paused state.
                         var enablePauseResume = currentGlobalState.HasFlag(AggregatedWorkerState.Running);

                         var scheduledBackupTransferStates = viewModel.GlobalBackupTransferState.ScheduledBackupTransferStates;
                         // Sums totals over all scheduled backups: totals of 0 and 3 give 3, so
                         // allZero is false; an empty dictionary sums to 0, giving true.
                         var totalCount = scheduledBackupTransferStates.Values.Sum(s => s.Stats.TotalCount);
                         var allZero = totalCount == 0;

                         View.RefreshFooterPauseResumeButton(pauseButtonState, enablePauseResume);
                         View.HideShowFooterPauseResumeButton(allZero);
                     })
                     .WithScope(subscriptions);

            // The emitted aggregate total is used only as a trigger; the handler recomputes from
            // the per-backup states, as the footer handler above does.
            viewModel.GlobalBackupTransferState.ObservableForPropertyValue(x => x.Stats.TotalCount)
            .ObserveOn(RxApp.MainThreadScheduler)
            .Subscribe(_ =>
            {
                var scheduledBackupTransferStates = viewModel.GlobalBackupTransferState.ScheduledBackupTransferStates;
                var totalCount = scheduledBackupTransferStates.Values.Sum(s => s.Stats.TotalCount);
                var allZero = totalCount == 0;
                View.HideShowFooterPauseResumeButton(allZero);
            })
            .WithScope(subscriptions);

            LseBannerViewModel lseBannerVm = viewModel.LseBannerViewModel;
            SyncDeprecationBannerViewModel syncDeprecationBannerVm = viewModel.SyncDeprecationBannerViewModel;
            SyncToBackupMigrationBannerViewModel syncToBackupMigrationBannerVm = viewModel.SyncToBackupMigrationBannerViewModel;

            // DistinctUntilChanged skips repeated equal values. In simplified mode only the
            // large-scale event banner is driven; otherwise the other two banners' current
            // visibility is reapplied, so all three stay consistent whichever one changes.
            lseBannerVm
                .ObservableForPropertyValue(v => v.ShouldShowLseBanner)
                .DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe((visible) =>
                {
                    if (viewModel.EnableCXUploadSimplification)
                    {
                        View.ShowLargeScaleEventBanner(visible);
                    }
                    else
                    {
                        View.ShowLseBanner(visible);
                        View.SetSyncDeprecationBannerVisibility(syncDeprecationBannerVm.ShouldShowSyncDeprecationBanner);
                        View.SetSyncToBackupMigrationBannerVisibility(syncToBackupMigrationBannerVm.ShouldShowSyncToBackupMigrationBanner);
                    }
                })
                .WithScope(subscriptions);

            syncDeprecationBannerVm
                .ObservableForPropertyValue(v => v.ShouldShowSyncDeprecationBanner)
                .DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe((visible) =>
                {
                    // In simplified mode the sync deprecation and migration banners are never
                    // updated from here.
                    if (viewModel.EnableCXUploadSimplification)
                    {
                        return;
                    }

                    View.SetSyncDeprecationBannerVisibility(visible);
                    View.SetSyncToBackupMigrationBannerVisibility(syncToBackupMigrationBannerVm.ShouldShowSyncToBackupMigrationBanner);
                })
                .WithScope(subscriptions);

            syncToBackupMigrationBannerVm
                .ObservableForPropertyValue(v => v.ShouldShowSyncToBackupMigrationBanner)
                .DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe((visible) =>
                {
                    if (viewModel.EnableCXUploadSimplification)
                    {
                        return;
                    }

                    View.SetSyncDeprecationBannerVisibility(syncDeprecationBannerVm.ShouldShowSyncDeprecationBanner);
                    View.SetSyncToBackupMigrationBannerVisibility(visible);
                })
                .WithScope(subscriptions);

            // The three uploads bindings copy time-remaining text, hidden state and uploading text
            // straight into the view.
            UploadsViewModel uploadsViewModel = viewModel.UploadsViewModel;

            uploadsViewModel.ObservableForPropertyValue(v => v.TimeRemainingText)
                .DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(text =>
                {
                    View.SetUploadsViewTimeRemainingText(text);
                })
                .WithScope(subscriptions);

            uploadsViewModel.ObservableForPropertyValue(v => v.IsHidden)
                .DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(hidden =>
                {
                    View.SetUploadsViewHidden(hidden);
                })
                .WithScope(subscriptions);

            // Without DistinctUntilChanged, every notification sets the text again, even when it
            // is equal.
            uploadsViewModel.ObservableForPropertyValue(v => v.UploadingText)
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(text =>
                {
                    View.SetFileRemainingFilesText(text);
                })
                .WithScope(subscriptions);

            // The flag is read once while wiring, so changing it later neither adds nor removes
            // these two subscriptions.
            if (viewModel.EnableCXUploadSimplification)
            {
                View.OnMenuButtonClick
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(screen =>
                    {
                        View.SetScreen(screen);

                        // Item loading is suspended on every screen except its own: sync items
                        // load only on Sync, restore items only on Restore.
                        viewModel.SyncTabViewModel.SyncItemsViewModel.SyncItemsLoadSuspended = screen != Screen.Sync;
                        viewModel.RestoreTabViewModel.TransferItemsViewModel.TransferItemsLoadSuspended = screen != Screen.Restore;
                    })
                    .WithScope(subscriptions);

                View.OnOpenPhotosOnWebButtonClick
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe(screen =>
                    {
                        // Records the metric before publishing the intent that opens the web
                        // photos link.
                        App.AddBusinessMetric(Diagnostics.BusinessMetrics.YourAccountClick, 1, "OpenPhotosWebsite");
                        App.EventService.Publish(new LaunchCloudDriveLinkIntent(CloudDriveLink.WebPhotos));
                    })
                    .WithScope(subscriptions);
            }

            return subscriptions;
        }

        /// <summary>
        /// Does nothing while a modal or lite modal sheet is open, because both share
        /// _modalWindowObserver.
        /// </summary>
        public void ShowModalView(IModalViewModel vm)
        {
            if (vm == null)
            {
                throw new ArgumentNullException(nameof(vm));
            }

            if (_modalWindowObserver != null)
            {
                return;
            }

            var window = View.Window;
            var modalViewController = new ModalViewController(vm);
            var modalWindow = new NSWindow
            {
                ContentView = modalViewController.View
            };

            // The completion handler is empty; all cleanup happens in the WillClose observer
            // below.
            window.BeginSheet(modalWindow, _ => { });

            // The observer listens only to this window's close; it unregisters itself and clears
            // the field, so another modal can open, then ends the sheet and disposes the window.
            _modalWindowObserver = NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification, o =>
            {
                if (_modalWindowObserver != null)
                {
                    NSNotificationCenter.DefaultCenter.RemoveObserver(_modalWindowObserver);
                    _modalWindowObserver = null;
                }

                window.EndSheet(modalWindow);
                modalWindow.Dispose();
            }, modalWindow);
        }

        /// <summary>
        /// Same flow as ShowModalView with a LiteModalViewController, sharing the same observer
        /// field and so the same one-at-a-time guard.
        /// </summary>
        public void ShowLiteModalView(ILiteModalViewModel vm)
        {
            if (vm == null)
            {
                throw new ArgumentNullException(nameof(vm));
            }

            if (_modalWindowObserver != null)
            {
                return;
            }

            var window = View.Window;
            var modalViewController = new LiteModalViewController(vm);
            var liteModalWindow = new NSWindow
            {
                ContentView = modalViewController.View
            };

            window.BeginSheet(liteModalWindow, _ => { });

            _modalWindowObserver = NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification, o =>
            {
                if (_modalWindowObserver != null)
                {
                    NSNotificationCenter.DefaultCenter.RemoveObserver(_modalWindowObserver);
                    _modalWindowObserver = null;
                }

                window.EndSheet(liteModalWindow);
                liteModalWindow.Dispose();
            }, liteModalWindow);
        }

        /// <summary>
        /// Uses its own observer field, so its guard is independent of the modal guard.
        /// </summary>
        public void ShowOverlayView(NSView view)
        {
            if (view == null)
            {
                throw new ArgumentNullException(nameof(view));
            }

            if (_overlayWindowObserver != null)
            {
                return;
            }

            var window = View.Window;
            var overlayWindow = new NSWindow { ContentView = view };

            window.BeginSheet(overlayWindow, _ => { });

            _overlayWindowObserver = NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification, o =>
            {
                if (_overlayWindowObserver != null)
                {
                    NSNotificationCenter.DefaultCenter.RemoveObserver(_overlayWindowObserver);
                    _overlayWindowObserver = null;
                }

                window.EndSheet(overlayWindow);
                overlayWindow.Dispose();
            }, overlayWindow);
        }

        public void ShowDragDropScanningOverlay()
        {
            View.ShowDragDropScanningOverlay();
        }

        public void RemoveDragDropScanningOverlay()
        {
            View.RemoveDragDropScanningOverlay();
        }

        /// <summary>
        /// Subscriptions are released before the view, so no binding updates a disposed view.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _subscriptions?.Dispose();
                View?.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Non-null exactly while a sheet from ShowModalView or ShowLiteModalView is open.
        /// </summary>
        private NSObject _modalWindowObserver;
        /// <summary>
        /// Non-null exactly while an overlay sheet is open.
        /// </summary>
        private NSObject _overlayWindowObserver;

        public override void ViewDidLayout()
        {
            base.ViewDidLayout();
            // Unregistering first clears all drag types, so after each layout the file names type
            // is the only one registered.
            View.UnregisterDraggedTypes();

            View.RegisterForDraggedTypes(
                    new string[] { NSPasteboard.NSFilenamesType });
        }
    }
}
