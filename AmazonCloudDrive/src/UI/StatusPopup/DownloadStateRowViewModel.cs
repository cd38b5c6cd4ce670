/*
 * Drives the download row of the status popup, supplying download icons, texts and the Restore
 * tab. It inherits the base class's status and call-to-action selection unchanged, and its only
 * action retries failed downloads.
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
    public sealed class DownloadStateRowViewModel : TransferStateRowViewModel<IGlobalDownloadTransferState>
    {
        private static readonly ImageType _transferringIcon = ImageType.DownloadBlue;

        public DownloadStateRowViewModel(
            IGlobalDownloadTransferState downloadTransferState,
            IColdBootStatus coldBootStatus,
            IEventService eventService)
            : base(downloadTransferState, coldBootStatus, eventService)
        {
            // Each dependency must be non-null. A null one ends construction with
            // ArgumentNullException naming that parameter.
            if (downloadTransferState == null)
            {
                throw new ArgumentNullException(nameof(downloadTransferState));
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

        protected override Screen TabType => Screen.Restore;

        protected override ImageType TransferringIcon => _transferringIcon;

        protected override string TransferringText => Strings.clouddrive_desktop_statuspopup_downloading;

        protected override string CompletedText => Strings.clouddrive_desktop_statuspopup_downloadcomplete;

        protected override string ColdBootingText => Strings.clouddrive_desktop_statuswindow_statuswaiting;

        protected override void Action()
        {
            // Every call to action other than RetryErrored is ignored here.
            if (ActionType != CallToAction.RetryErrored)
            {
                return;
            }

            // Unlike backups, the retry intent carries no path, so a single intent covers all
            // failed downloads. The health metric is pivoted on Restore.
            EventService.Publish(new RetryErroredDownloadsIntent());
            App.AddHealthMetricWithPivot(HealthMetrics.CallToAction.RetryErrored, Pivots.TransferMode.Restore);
        }
    }
}
