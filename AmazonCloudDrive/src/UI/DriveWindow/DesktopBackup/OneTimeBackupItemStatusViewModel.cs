/*
 * Turns a one-time backup's aggregated transfer state into the status text, tooltip and alert
 * level shown for that item. The constructor applies the initial state straight away. Later states
 * go through the OnStateChanged override, which accepts only the concrete BackupTransferState. The
 * mapping reads two other inputs: the global worker pause flag and the cold-boot state. Cases are
 * tried in a fixed order: failures, then pause, then cold-boot waiting, then the plain transfer
 * states.
 */
using System;
using System.Reactive.Subjects;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Resources;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackup
{
    public sealed class OneTimeBackupItemStatusViewModel : BackupItemStatusViewModel
    {
        public OneTimeBackupItemStatusViewModel(IBackupTransferState state, IAppStatus appStatus, IColdBootStatus coldBootStatus)
            : base(state, coldBootStatus, appStatus)
        {
            // Applying the initial state here gives the status text before any later state change
            // arrives.
            OnStateChanged(state);
        }

        protected override void OnStateChanged([NotNull] IBackupTransferState state)
        {
            // Any other IBackupTransferState implementation is rejected with an exception rather
            // than shown with a wrong status.
            if (state is not BackupTransferState t)
            {
                throw new ArgumentException("Incorrect transfer state type wired for one-time backup item");
            }
            InternalOnStateChanged(t);
        }

        private void InternalOnStateChanged(BackupTransferState state)
        {
            // The pause flag comes from the shared global worker state, not from this item's
            // transfer state.
            var globalStateIsPaused = WorkersStateMachine.GlobalState.HasFlag(AggregatedWorkerState.Paused);
            // This is true only while the cold-boot state is Unknown or InProgress. When
            // ColdBootStatus is null, both lifted comparisons are false, so the value is false.
            var isBackupReady = ColdBootStatus?.ColdBootState == ColdBootState.Unknown ||
                                ColdBootStatus?.ColdBootState == ColdBootState.InProgress;

            var s = state;
            // A switch statement with patterns takes the first case that matches, in the order
            // written. So the failure states come before pause, pause before the cold-boot waiting
            // text, and waiting before the plain InProgress text.
            switch (s.State)
            {
                case AggregatedTransferState.CompletedWithFailures:
                case AggregatedTransferState.Failed:
                {
                    // The failed count chooses the format and is also its argument. A count of 1
                    // uses the singular format, and a count of 3 uses the plural format.
                    var errorsText = s.Stats.FailedCount == 1
                        ? Strings.clouddrive_desktop_singular_errorsformat
                        : Strings.clouddrive_desktop_plural_errorsformat;

                    // The error text becomes the main status, with no tooltip and the Error alert
                    // level.
                    Update(
                        string.Format(errorsText, s.Stats.FailedCount),
                        null,
                        BackupStatusAlertLevel.Error);

                    break;
                }
                case var _ when globalStateIsPaused &&
                                                       state.State == AggregatedTransferState.Failed:
                {
                    var errorsText = s.Stats.FailedCount == 1
                        ? Strings.clouddrive_desktop_singular_errorsformat
                        : Strings.clouddrive_desktop_plural_errorsformat;

                    Update(
                        Strings.clouddrive_desktop_statuswindow_scheduletab_paused,
                        string.Format(errorsText, s.Stats.FailedCount));

                    break;
                }
                // While workers are globally paused, every remaining state shows only the paused
                // text, Completed included.
                case var _ when globalStateIsPaused:
                {
                    Update(Strings.clouddrive_desktop_statuswindow_scheduletab_paused);

                    break;
                }
                // For example, InProgress while the cold-boot state is Unknown shows the waiting
                // text instead of the uploading text.
                case var _ when (s.State == AggregatedTransferState.InProgress ||
                                 s.State == AggregatedTransferState.InProgressWithFailures ||
                                 s.State == AggregatedTransferState.Unknown) && isBackupReady:
                {
                    Update(Strings.clouddrive_desktop_statuswindow_statuswaiting,
                        statusToolTipText: Strings.clouddrive_desktop_statuswindow_statuswaiting_upload_tooltip,
                        alertLevel: BackupStatusAlertLevel.Info);

                    break;
                }
                case AggregatedTransferState.Completed:
                {
                    Update(Strings.clouddrive_desktop_statuspopup_backupcomplete,
                        alertLevel: BackupStatusAlertLevel.Success);

                    break;
                }
                case AggregatedTransferState.InProgress:
                {
                    Update(Strings.clouddrive_desktop_upload_statuswindow_statusuploading,
                        alertLevel: BackupStatusAlertLevel.Info);

                    break;
                }
                case AggregatedTransferState.InProgressWithFailures:
                {
                    var errorsText = s.Stats.FailedCount == 1
                        ? Strings.clouddrive_desktop_singular_errorsformat
                        : Strings.clouddrive_desktop_plural_errorsformat;

                    Update(Strings.clouddrive_desktop_upload_statuswindow_statusuploading,
                        string.Format(errorsText, s.Stats.FailedCount),
                        BackupStatusAlertLevel.Info);

                    break;
                }
                case AggregatedTransferState.Preparing:
                {
                    Update(Strings.clouddrive_desktop_contextmenu_message_getchanges, alertLevel: BackupStatusAlertLevel.Info);

                    break;
                }
                // Unknown reaches this case only when workers are not paused and the cold-boot
                // state is neither Unknown nor InProgress. The status is then cleared.
                case AggregatedTransferState.Unknown:
                {
                    Update(string.Empty);
                    break;
                }
            }
        }
    }
}
