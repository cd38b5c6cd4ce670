/*
 * Drives the sync row of the status popup: sync icons and texts, the Sync tab with the Syncing
 * filter, and a retry action for failed sync items. UpdateStatusIconAndText maps the global sync
 * state to an icon and text in a fixed order, where the first match wins. It never consults cold
 * boot status, so a pending sync reads as syncing even during cold boot.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.Intents;
using System;
using Amazon.CloudDrive.UI.StatusPopup;

namespace Amazon.CloudDrive.UI.StatusPopup
{
    public sealed class SyncStateRowViewModel : TransferStateRowViewModel<IGlobalSyncTransferState>
    {
        private static readonly ImageType _transferringIcon = ImageType.SyncBlue;

        public SyncStateRowViewModel(
            IGlobalSyncTransferState syncTransferState,
            IColdBootStatus coldBootStatus,
            IEventService eventService)
            : base(syncTransferState, coldBootStatus, eventService)
        {
            // Each dependency must be non-null. A null one ends construction with
            // ArgumentNullException naming that parameter.
            if (syncTransferState == null)
            {
                throw new ArgumentNullException(nameof(syncTransferState));
            }

            if (coldBootStatus == null)
            {
                throw new ArgumentNullException(nameof(coldBootStatus));
            }

            if (eventService == null)
            {
                throw new ArgumentNullException(nameof(eventService));
            }
        }

        protected override Screen TabType => Screen.Sync;

        /// <summary>
        /// The Syncing filter is supplied together with the Sync tab type.
        /// </summary>
        protected override TransferItemFilter TabFilter => TransferItemFilter.Syncing;

        protected override ImageType TransferringIcon => _transferringIcon;

        protected override string TransferringText => Strings.clouddrive_desktop_statuspopup_syncing;

        protected override string CompletedText => Strings.clouddrive_desktop_statuspopup_synccomplete;

        protected override string ColdBootingText => Strings.clouddrive_desktop_statuswindow_statuswaiting;

        protected override void Action()
        {
            // Only RetryErrored does anything here. One intent without a path retries all failed
            // sync items, and the metric is pivoted on Sync.
            if (ActionType != CallToAction.RetryErrored)
            {
                return;
            }

            EventService.Publish(new RetryFailedSyncItemsIntent());
            App.AddHealthMetricWithPivot(HealthMetrics.CallToAction.RetryErrored, Pivots.TransferMode.Sync);
        }

        /// <summary>
        /// Completion is tested before pending and suspension, so a completed state never shows the
        /// syncing icon. If no branch matches, the previous icon and text remain.
        /// </summary>
        protected override void UpdateStatusIconAndText()
        {
            var state = GlobalState;

            if (state.Completed() && state.WithoutErrors())
            {
                StatusIcon = CompletedIcon;
                StatusText = CompletedText;
                return;
            }

            if (state.Completed() && state.WithErrors())
            {
                StatusIcon = ErroredIcon;
                StatusText = CompletedText;
                return;
            }

            if (state.Pending())
            {
                StatusIcon = TransferringIcon;
                StatusText = TransferringText;
                return;
            }

            // A suspended sync without errors is shown exactly like a completed one.
            if (state.Suspended() && state.WithoutErrors())
            {
                StatusIcon = CompletedIcon;
                StatusText = CompletedText;
                return;
            }

            // Suspended with errors gets the error icon but keeps the completed text, as a
            // completed state with errors does.
            if (state.Suspended() && state.WithErrors())
            {
                StatusIcon = ErroredIcon;
                StatusText = CompletedText;
            }
        }
    }
}
