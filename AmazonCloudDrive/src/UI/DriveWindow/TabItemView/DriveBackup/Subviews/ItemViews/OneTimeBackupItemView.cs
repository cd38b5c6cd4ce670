/*
 * Row view for a one-time upload item. It builds a context menu with view details, clear history,
 * cancel uploads and retry failed actions, and keeps each action's Enabled state in step with the
 * item's transfer counts. The stats summary is shown directly as the tooltip, and worker-state
 * changes are ignored. SetContext runs CreateMenu before the wiring here, so the menu-item fields
 * exist when the subscriptions start.
 */
using System;
using System.Reactive.Linq;
using AppKit;
using Foundation;
using ReactiveUI;
using Splat;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup.Subviews.ItemViews
{
    public class OneTimeBackupItemView : BackupItemView
    {
        private NSMenu _menu;
        private NSMenuItem _clearHistoryItem;
        private NSMenuItem _cancelUploadsMenuItem;
        private NSMenuItem _retryFailedMenuItem;

        /// <summary>
        /// The base subscriptions go into Scope first, so all of them share one lifetime.
        /// </summary>
        protected override void InternalWireEvents(IBackupItem backupItem, IGlobalBackupTransferState globalBackupTransferState)
        {
            base.InternalWireEvents(backupItem, globalBackupTransferState);

            // using sample and DistinctUntilChanged so the Retry Failed Items button is updated at most every half second.
            backupItem.State.Stats
                .ObservableForPropertyValue(x => x.FailedCount)
                .Sample(TimeSpan.FromMilliseconds(500))
                .DistinctUntilChanged()
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(failedCount => _retryFailedMenuItem.Enabled = failedCount > 0)
                .WithScope(Scope);

            // Merges two separate counts and re-reads both on any change, so the enabled state
            // reflects the current queued and in-progress totals.
            backupItem.State.Stats
                .ObservableForPropertyValue(x => x.QueuedCount)
                .Merge(backupItem.State.Stats.ObservableForPropertyValue(x => x.InProgressCount))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => _cancelUploadsMenuItem.Enabled = backupItem.State.Stats.QueuedCount > 0 || backupItem.State.Stats.InProgressCount > 0)
                .WithScope(Scope);

            // Clear history is enabled when any finished count is above zero; for example,
            // completed 0, canceled 0 and failed 2 gives true.
            backupItem.State.Stats
                .ObservableForPropertyValue(x => x.CompletedCount)
                .Merge(backupItem.State.Stats.ObservableForPropertyValue(x => x.CanceledCount))
                .Merge(backupItem.State.Stats.ObservableForPropertyValue(x => x.FailedCount))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => _clearHistoryItem.Enabled = backupItem.State.Stats.CompletedCount > 0 || backupItem.State.Stats.CanceledCount > 0 || backupItem.State.Stats.FailedCount > 0)
                .WithScope(Scope);
        }

        /// <summary>
        /// Discards the previous menu, then returns early without assigning Menu when there is no
        /// event service or the item is not a OneTimeBackupItem.
        /// </summary>
        protected override void CreateMenu(IBackupItem backupItem)
        {
            Menu?.RemoveAllItems();
            Menu?.Dispose();
            _menu = new NSMenu();

            var eventService = Locator.Current.GetService<IEventService>();
            if (eventService == null)
            {
                return;
            }

            if (backupItem is not OneTimeBackupItem)
            {
                return;
            }

            // Uses the same click action as clicking the row itself.
            var viewDetailsItem = new NSMenuItem(Strings.clouddrive_desktop_statuswindow_scheduletab_viewdetails_button, delegate
            {
                ClickAction?.Invoke();
            });

            _clearHistoryItem = new NSMenuItem(Strings.clouddrive_desktop_statuswindow_clearcompletedbuttontitle, delegate
            {
                eventService.Publish(new ClearCompletedUploadsIntent());
            });

            _cancelUploadsMenuItem = new NSMenuItem(Strings.clouddrive_desktop_statuswindow_canceluploadbuttontitle, delegate
            {
                // The command is resolved when the item is clicked, not when the menu is built.
                var cancelManualUploadsCommand = Locator.Current.GetService<CancelManualUploadsCommand>();
                cancelManualUploadsCommand?.Execute(null);
            });

            _retryFailedMenuItem = new NSMenuItem(Strings.clouddrive_desktop_statuswindow_retryfailedbuttontitle, delegate
            {
                // The item's ScheduleId is captured, so the retry targets this row's schedule.
                eventService.Publish(new RetryErroredUploadsIntent(backupItem.ScheduleId));
            });

            // Turning off auto-enabling keeps the Enabled values that the count subscriptions set,
            // instead of letting AppKit recompute them.
            _menu.AutoEnablesItems = false;
            _menu.AddItem(viewDetailsItem);
            _menu.AddItem(NSMenuItem.SeparatorItem);
            _menu.AddItem(_clearHistoryItem);
            _menu.AddItem(_cancelUploadsMenuItem);
            _menu.AddItem(_retryFailedMenuItem);

            Menu = _menu;
        }

        protected override void RefreshSummaryToolTip(string toolTip)
        {
            ToolTip = toolTip;
        }

        /// <summary>
        /// This row type has no reaction to worker-state changes.
        /// </summary>
        protected override void OnWorkerStateChanged(AggregatedWorkerState workerState, IBackupTransferState backupTransferState)
        {
        }

        /// <summary>
        /// The menu is emptied before its items are disposed, and references are cleared on both
        /// paths.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _menu?.RemoveAllItems();
                _clearHistoryItem?.Dispose();
                _cancelUploadsMenuItem?.Dispose();
                _retryFailedMenuItem?.Dispose();
                _menu?.Dispose();
            }

            _menu = null;
            _clearHistoryItem = null;
            _cancelUploadsMenuItem = null;
            _retryFailedMenuItem = null;

            base.Dispose(disposing);
        }
    }
}
