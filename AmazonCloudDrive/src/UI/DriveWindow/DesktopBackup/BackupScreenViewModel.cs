/*
 * Builds the Backup tab's view model from injected child view models and forwards tab-level
 * actions to them. Every dependency is null-checked before anything is stored. Selection lives in
 * BackupItemsViewModel, and this class reads it: when the tab is shown or hidden, the
 * HandleSelectedScreen override suspends or resumes loading for the detail list that matches the
 * selected item. A filter set on the tab goes to both detail lists. The add command does not open
 * a window itself; it publishes an intent through the event service and leaves the rest to
 * whatever handles that intent.
 */
using System;
using System.Windows.Input;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackup
{
    /// <summary>
    /// Backup tab: exposes the item list, picker and empty-state views, and opens backup setup for
    /// a new scheduled backup.
    /// </summary>
    public sealed class BackupScreenViewModel : TabScreenViewModel
    {
        public BackupScreenViewModel(ISchedulers schedulers,
                                     IGlobalBackupTransferState globalBackupTransferState,
                                     BackupItemsViewModel backupItemsViewModel,
                                     CloudDrivePickerViewModel cloudDrivePickerViewModel,
                                     EmptyBackupStateViewModel emptyBackupStateViewModel,
                                     IColdBootStatus coldBootStatus,
                                     IEventService eventService,
                                     IAppStatus appStatus) : base(schedulers)
        {
            // Each check throws ArgumentNullException naming the missing argument, so construction
            // stops before any property is assigned or cold boot observation starts.
            if (schedulers == null) {
                throw new ArgumentNullException("schedulers", "[NullGuard] schedulers is null.");
            }
            if (globalBackupTransferState == null) {
                throw new ArgumentNullException("globalBackupTransferState", "[NullGuard] globalBackupTransferState is null.");
            }
            if (backupItemsViewModel == null) {
                throw new ArgumentNullException("backupItemsViewModel", "[NullGuard] backupItemsViewModel is null.");
            }
            if (cloudDrivePickerViewModel == null) {
                throw new ArgumentNullException("cloudDrivePickerViewModel", "[NullGuard] cloudDrivePickerViewModel is null.");
            }
            if (emptyBackupStateViewModel == null) {
                throw new ArgumentNullException("emptyBackupStateViewModel", "[NullGuard] emptyBackupStateViewModel is null.");
            }
            if (coldBootStatus == null) {
                throw new ArgumentNullException("coldBootStatus", "[NullGuard] coldBootStatus is null.");
            }
            if (eventService == null) {
                throw new ArgumentNullException("eventService", "[NullGuard] eventService is null.");
            }
            if (appStatus == null) {
                throw new ArgumentNullException("appStatus", "[NullGuard] appStatus is null.");
            }
            GlobalBackupTransferState = globalBackupTransferState;
            BackupItemsViewModel = backupItemsViewModel;
            PickerViewModel = cloudDrivePickerViewModel;
            EmptyBackupStateViewModel = emptyBackupStateViewModel;
            // The workers state machine is read from appStatus once, here. The getter-only
            // property keeps that instance, so later replacement of appStatus.WorkersStateMachine
            // is not reflected.
            WorkersStateMachine = appStatus.WorkersStateMachine;
            // Cold boot observation starts when the screen is built so status view models see cold
            // boot state changes.
            coldBootStatus.StartObservingColdBoot();
            // The can-execute delegate always returns true, so the command is never disabled. Its
            // parameter is ignored, and every execution publishes a fresh intent with a new
            // parameters object.
            AddScheduledBackupCommand = new DelegateCommand(a => {
                                                               // A new backup opens in create mode with both source
                                                               // and destination editable.
                                                               eventService.Publish(new ShowBackupConfigurationWindowIntent(new BackupConfigurationParams {
                                                                                                                                                                 BackupConfigurationMode
                                                                                                                                                                     = BackupConfigurationMode
                                                                                                                                                                         .Create,
                                                                                                                                                                 CanChangeSource = true,
                                                                                                                                                                 CanChangeDestination = true
                                                                                                                                                            }));
                                                           }, _ => true);
        }

        public IGlobalBackupTransferState GlobalBackupTransferState { get; }

        /// <summary>
        /// The view binds to this for the item list and selection, and SetFilter and
        /// HandleSelectedScreen reach the two detail view models through it.
        /// </summary>
        public BackupItemsViewModel BackupItemsViewModel { get; }

        public CloudDrivePickerViewModel PickerViewModel { get; }

        public EmptyBackupStateViewModel EmptyBackupStateViewModel { get; }

        public IWorkersStateMachine WorkersStateMachine { get; }

        public ICommand AddScheduledBackupCommand { get; }

        /// <summary>
        /// One filter is applied to both the one-time and the scheduled detail lists so they stay
        /// consistent.
        /// </summary>
        public override void SetFilter(TransferItemFilter filter)
        {
            // The one-time list takes the filter through SelectedFilter and the scheduled list
            // through DisplayFilter; both receive the same filter instance.
            BackupItemsViewModel.OneTimeBackupItemsViewModel.SelectedFilter = filter;
            BackupItemsViewModel.ScheduledBackupItemsViewModel.DisplayFilter = filter;
        }

        /// <summary>
        /// Loading for the selected item's detail list is suspended while the tab is hidden and
        /// resumed when it is shown; with no selection nothing changes.
        /// </summary>
        protected override void HandleSelectedScreen(bool isSelected)
        {
            // With nothing selected, neither suspension flag changes, so each detail view model
            // keeps whatever flag it was last given.
            if (BackupItemsViewModel.SelectedItem == null)
                return;

            // The one-time backup is recognized by its fixed "ManualUpload" ScheduleId.
            if (BackupItemsViewModel.SelectedItem.ScheduleId == "ManualUpload") {
                // Hiding the tab (isSelected false) sets TransferItemsLoadSuspended to true, and
                // showing it again sets it back to false.
                BackupItemsViewModel.OneTimeBackupItemsViewModel.TransferItemsLoadSuspended = !isSelected;
            } else {
                // Any other ScheduleId goes to the scheduled detail view model. Only the flag for
                // the selected kind is touched; the other view model keeps its previous value.
                BackupItemsViewModel.ScheduledBackupItemsViewModel.LoadSuspended = !isSelected;
            }
        }

        /// <summary>
        /// Left empty, so a tab state update does nothing for this screen.
        /// </summary>
        protected override void UpdateTabState()
        {
        }
    }
}
