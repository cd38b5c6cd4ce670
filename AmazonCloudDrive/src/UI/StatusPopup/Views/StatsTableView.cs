/*
 * Shows three fixed-height status rows (backup, download, sync) stacked vertically and filling
 * this view, each refreshed from the matching row view model in the popup view model. The rows are
 * filled once during construction and again whenever any of the thirteen watched transfer counts
 * changes, with the refresh moved onto the main thread. The download and sync rows are hidden
 * while their total count is zero; the backup row's visibility is never changed here. The change
 * subscription lives in `_scope` and is released in `Dispose`.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Utilities;
using AppKit;
using ReactiveUI;
using DisposableExtensions = Amazon.CloudDrive.Helpers.DisposableExtensions;

namespace Amazon.CloudDrive.UI.StatusPopup.Views
{
    public class StatsTableView : NSView
    {
        private readonly StatusPopupViewModel _statusPopupViewModel;

        private BackupStateRowView _backupRowView;
        private DownloadStateRowView _downloadRowView;
        private SyncStateRowView _syncRowView;
        private NSStackView _stackView;
        /// <summary>
        /// Holds the stats subscription created in `WireEvents`; `Dispose` disposes it and sets it
        /// to null.
        /// </summary>
        private CompositeDisposable _scope;

        public StatsTableView(StatusPopupViewModel statusPopupViewModel)
        {
            _statusPopupViewModel = statusPopupViewModel ?? throw new ArgumentNullException(nameof(statusPopupViewModel));
            Initialize();
        }

        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;

            _stackView = new NSStackView()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = nameof(_stackView),
                Orientation = NSUserInterfaceLayoutOrientation.Vertical,
                EdgeInsets = new NSEdgeInsets(),
                Spacing = 0,
            };

            AddSubview(_stackView);
            AddConstraints(
                _stackView.FillingView(this));


            _backupRowView = new BackupStateRowView(nameof(_backupRowView));
            _downloadRowView = new DownloadStateRowView(nameof(_downloadRowView));
            _syncRowView = new SyncStateRowView(nameof(_syncRowView));

            // Each row gets a fixed 50-point height, so the three rows together need 150 points.
            AddConstraints(
                _backupRowView.WithHeight(50),
                _downloadRowView.WithHeight(50),
                _syncRowView.WithHeight(50)
            );

            // The array order sets the on-screen order, top to bottom: backup, download, sync.
            _stackView.SetViews(new NSView[] { _backupRowView, _downloadRowView, _syncRowView }, NSStackViewGravity.Top);

            // `ReloadRows` runs before `WireEvents` so the rows have content at once.
            // `CombineLatest` emits nothing until every one of its sources has produced a value.
            ReloadRows();
            WireEvents();
        }

        private void WireEvents()
        {
            _scope = new CompositeDisposable();


            var backupStats = _statusPopupViewModel.BackupStateRowViewModel.GlobalState.Stats;
            var downloadStats = _statusPopupViewModel.DownloadStateRowViewModel.GlobalState.Stats;
            var syncStats = _statusPopupViewModel.SyncStateRowViewModel.GlobalState.Stats;
            // Backup contributes five counts, including `SuspendedCount`, and download and sync
            // contribute four each, which makes 13 sources. The subscription is passed to
            // `WithScope` along with `_scope`, which `Dispose` releases.
            DisposableExtensions.WithScope(
                Observable.CombineLatest(new IObservable<int>[]
                    {
                        backupStats.ObservableForPropertyValue(x => x.InProgressCount),
                        backupStats.ObservableForPropertyValue(x => x.QueuedCount),
                        backupStats.ObservableForPropertyValue(x => x.SuspendedCount),
                        backupStats.ObservableForPropertyValue(x => x.FailedCount),
                        backupStats.ObservableForPropertyValue(x => x.CompletedCount),
                        downloadStats.ObservableForPropertyValue(x => x.InProgressCount),
                        downloadStats.ObservableForPropertyValue(x => x.QueuedCount),
                        downloadStats.ObservableForPropertyValue(x => x.FailedCount),
                        downloadStats.ObservableForPropertyValue(x => x.CompletedCount),
                        syncStats.ObservableForPropertyValue(x => x.InProgressCount),
                        syncStats.ObservableForPropertyValue(x => x.QueuedCount),
                        syncStats.ObservableForPropertyValue(x => x.FailedCount),
                        syncStats.ObservableForPropertyValue(x => x.CompletedCount),
                    })
                    .ObserveOn(RxApp.MainThreadScheduler)
                    .Subscribe((_) =>
                    {
                        // The combined values are ignored, and `ReloadRows` rereads all three view
                        // models, so any single count change refreshes every row.
                        ReloadRows();
                    }),
                _scope);
        }

        private void ReloadRows()
        {
            _backupRowView.RefreshView(_statusPopupViewModel.BackupStateRowViewModel);
            _downloadRowView.RefreshView(_statusPopupViewModel.DownloadStateRowViewModel);
            _syncRowView.RefreshView(_statusPopupViewModel.SyncStateRowViewModel);

            // A `TotalCount` of 0 hides the row, and any positive total shows it again on the next
            // reload.
            _downloadRowView.Hidden = _statusPopupViewModel.DownloadStateRowViewModel.GlobalState.Stats.TotalCount == 0;
            _syncRowView.Hidden = _statusPopupViewModel.SyncStateRowViewModel.GlobalState.Stats.TotalCount == 0;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
                _stackView?.Dispose();
            }

            _scope = null;

            base.Dispose(disposing);
        }
    }
}
