/*
 * List entry for the one-time backup. It keeps the transfer state and a
 * OneTimeBackupItemStatusViewModel built from that state, and tracks a bindable Selected flag. It
 * reports the fixed ScheduleId "ManualUpload", which BackupItemsViewModel compares against to tell
 * it apart from scheduled items. Disposing the entry disposes both the status view model and the
 * transfer state.
 */
using System;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackup
{
    public sealed class OneTimeBackupItem : ReactiveLiteObject, IBackupItem
    {
        private bool _selected;

        public OneTimeBackupItem(IBackupTransferState state, IAppStatus appStatus, IColdBootStatus coldBootStatus)
        {
            if (state == null) {
                throw new ArgumentNullException("state", "[NullGuard] state is null.");
            }
            if (appStatus == null) {
                throw new ArgumentNullException("appStatus", "[NullGuard] appStatus is null.");
            }
            if (coldBootStatus == null) {
                throw new ArgumentNullException("coldBootStatus", "[NullGuard] coldBootStatus is null.");
            }
            State = state;
            // The status view model subscribes to the same state object this item later disposes.
            StatusViewModel = new OneTimeBackupItemStatusViewModel(state, appStatus, coldBootStatus);
        }

        public string Name => Strings.clouddrive_desktop_backup_onetimebackupitem_title;

        /// <summary>
        /// BackupItemsViewModel matches this exact string in its Create, Delete and Select paths.
        /// </summary>
        public string ScheduleId => "ManualUpload";

        public BackupItemStatusViewModel StatusViewModel { get; }

        public bool IsScheduledBackup => false;

        public IBackupTransferState State { get; }

        /// <summary>
        /// Set to true by BackupItemsViewModel's SelectedItem setter and back to false by its
        /// ClearSelection.
        /// </summary>
        public bool Selected {
            get { return _selected; }
            set { this.RaiseAndSetIfChanged(ref _selected, value); }
        }

        /// <summary>
        /// The status view model is disposed before State, so its subscription to the state ends
        /// before the state itself is disposed.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if (disposing) {
                StatusViewModel?.Dispose();
                State?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
