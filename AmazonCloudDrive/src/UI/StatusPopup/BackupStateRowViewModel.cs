/*
 * Drives the backup row of the status popup. It supplies the backup icons, texts and tab, picks a
 * call to action, and when that action runs it publishes intents and records metrics. GlobalState,
 * ColdBootStatus, EventService and the shared completed and errored icons come from the base
 * class, and this class only reads them. UpdateStatusIconAndText maps the global backup state to
 * an icon and text, testing completion before pending, cold boot and suspension. GetActionType
 * offers to start a backup when nothing has been counted yet.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Intents;
using System;
using Amazon.CloudDrive.UI.StatusPopup;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.StatusPopup
{
    public sealed class BackupStateRowViewModel : TransferStateRowViewModel<IGlobalBackupTransferState>
    {
        private static readonly ImageType _transferringIcon = ImageType.BackupBlue;
        private static readonly ImageType _pausedIcon = ImageType.PauseGray;
        private static readonly string PausedText = Strings.clouddrive_desktop_statuspopup_backuppaused;

        public BackupStateRowViewModel(
            IGlobalBackupTransferState backupTransferState,
            IColdBootStatus coldBootStatus,
            IEventService eventService)
            : base(backupTransferState, coldBootStatus, eventService)
        {
            // Each dependency must be non-null. A null one ends construction with
            // ArgumentNullException naming that parameter.
            if (backupTransferState == null)
            {
                throw new ArgumentNullException(nameof(backupTransferState));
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

        protected override ImageType TransferringIcon => _transferringIcon;

        protected override string TransferringText => Strings.clouddrive_desktop_statuspopup_backingup;

        protected override string CompletedText => Strings.clouddrive_desktop_backup_complete;

        protected override string ColdBootingText => Strings.clouddrive_desktop_statuswindow_statuswaiting;

        protected override Screen TabType => Screen.Backup;

        protected override void Action()
        {
            switch (ActionType)
            {
                case CallToAction.RetryErrored:
                    // Only scheduled backups with at least one failed item get a retry intent,
                    // each keyed by its path. For example, schedules with 2 and 0 failures yield
                    // one intent, for the first.
                    foreach (var (path, state) in GlobalState.ScheduledBackupTransferStates)
                    {
                        if (state.Stats.FailedCount == 0)
                        {
                            continue;
                        }

                        EventService.Publish(new RetryErroredUploadsIntent(path));
                    }

                    // With no one-time backup state, the lifted comparison null > 0 is false and
                    // nothing is published. Otherwise its failures are retried under the fixed key
                    // "ManualUpload".
                    if (GlobalState.OneTimeBackupTransferState?.Stats.FailedCount > 0)
                    {
                        EventService.Publish(new RetryErroredUploadsIntent("ManualUpload"));
                    }

                    // Recorded once per action, however many intents were published, including
                    // none.
                    App.AddHealthMetricWithPivot(HealthMetrics.CallToAction.RetryErrored, Pivots.TransferMode.Backup);
                    break;

                case CallToAction.StartBackup:
                    // Opens the backup configuration window in create mode with both source and
                    // destination editable, so the user sets up a new backup from the start.
                    EventService.Publish(new ShowBackupConfigurationWindowIntent(new BackupConfigurationParams
                    {
                        BackupConfigurationMode = BackupConfigurationMode.Create,
                        CanChangeSource = true,
                        CanChangeDestination = true,
                    }));

                    App.AddBusinessMetric(BusinessMetrics.StatusPopupStartBackup);

                    App.AddHealthMetricWithPivot(HealthMetrics.CallToAction.StartBackup, Pivots.TransferMode.Backup);
                    break;
            }
        }

        /// <summary>
        /// A total count of zero means the backup state has no items, so the row offers to start a
        /// backup. Any other count defers to the base class's choice.
        /// </summary>
        protected override CallToAction GetActionType()
        {
            if (GlobalState.Stats.TotalCount == 0)
            {
                return CallToAction.StartBackup;
            }

            return base.GetActionType();
        }

        /// <summary>
        /// Checks run in a fixed order and the first match wins, so a completed state is never
        /// shown as cold booting or paused. If no branch matches, the previous icon and text stay
        /// as they were.
        /// </summary>
        protected override void UpdateStatusIconAndText()
        {
            // A null ColdBootStatus makes this pattern test false, so the row then behaves as if
            // cold boot had finished.
            var coldBooting = ColdBootStatus?.ColdBootState is ColdBootState.Unknown or ColdBootState.InProgress;
            var state = GlobalState;

            if (state.Completed() && state.WithoutErrors())
            {
                StatusIcon = CompletedIcon;
                StatusText = CompletedText;
                return;
            }

            // Errors change only the icon. The text still reads as complete.
            if (state.Completed() && state.WithErrors())
            {
                StatusIcon = ErroredIcon;
                StatusText = CompletedText;
                return;
            }

            // While pending with cold boot unknown or in progress, the base class's cold-boot icon
            // and text replace the transferring ones.
            if (state.Pending() && coldBooting)
            {
                UpdateColdBootStatusTextAndIcon();
                return;
            }

            if (state.Pending())
            {
                StatusIcon = TransferringIcon;
                StatusText = TransferringText;
                return;
            }

            if (state.Suspended() && state.WithoutErrors())
            {
                StatusIcon = _pausedIcon;
                StatusText = PausedText;
                return;
            }

            // Errors while suspended keep the paused text but swap in the error icon.
            if (state.Suspended() && state.WithErrors())
            {
                StatusIcon = ErroredIcon;
                StatusText = PausedText;
            }
        }
    }
}
