/*
 * View model for the backup window's list: a sorted collection of scheduled backup items, an
 * optional one-time item with the id "ManualUpload", and the current selection. The constructor
 * checks its dependencies and builds the collection. It then registers the collection for
 * cross-thread binding on the main thread, subscribes to backup state changes, and starts Load on
 * a worker thread. Load fills the list from the global transfer state, and OnBackupStateChanged
 * then keeps it in step as schedules are created, modified or deleted. Both Load and
 * OnBackupStateChanged change the collection under _itemsLock, the same lock handed to binding
 * synchronization. Selecting an item asks the matching child view model to load its details.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Weblab;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackup
{
    public sealed class BackupItemsViewModel : ReactiveLiteObject
    {
        private readonly ISchedulesManager _schedulesManager;
        /// <summary>
        /// Shared between the code that changes ScheduledBackupItems and the binding engine through
        /// EnableCollectionSynchronization, so both take the same lock.
        /// </summary>
        private readonly object _itemsLock;
        private readonly IDisposable _stateChangeSubscriptions;
        private readonly IAppStatus _appStatus;
        private readonly IAppSettings _appSettings;
        private readonly IRemoteExperimentHelper _remoteExperimentHelper;
        private readonly IColdBootStatus _coldBootStatus;

        /// <summary>
        /// Recomputed at the start of each Load from the remote experiment treatment and read only
        /// inside Load.
        /// </summary>
        private bool _enableCxUploadSimplification;
        private IBackupItem _selectedItem;
        /// <summary>
        /// Null until a one-time transfer state exists, and null again after that item's Delete
        /// change.
        /// </summary>
        private OneTimeBackupItem _oneTimeBackupItem;

        public BackupItemsViewModel(ISchedulesManager schedulesManager,
                                    IGlobalBackupTransferState globalBackupTransferState,
                                    ScheduledBackupItemsViewModel scheduledBackupItemsViewModel,
                                    OneTimeBackupItemsViewModel oneTimeBackupItemsViewModel,
                                    IBindingOperations bindingOperations,
                                    IAppStatus appStatus,
                                    IColdBootStatus coldBootStatus,
                                    IRemoteExperimentHelper remoteExperimentHelper,
                                    IAppSettings appSettings)
        {
            if (schedulesManager == null) {
                throw new ArgumentNullException("schedulesManager", "[NullGuard] schedulesManager is null.");
            }
            if (globalBackupTransferState == null) {
                throw new ArgumentNullException("globalBackupTransferState", "[NullGuard] globalBackupTransferState is null.");
            }
            if (scheduledBackupItemsViewModel == null) {
                throw new ArgumentNullException("scheduledBackupItemsViewModel", "[NullGuard] scheduledBackupItemsViewModel is null.");
            }
            if (oneTimeBackupItemsViewModel == null) {
                throw new ArgumentNullException("oneTimeBackupItemsViewModel", "[NullGuard] oneTimeBackupItemsViewModel is null.");
            }
            if (bindingOperations == null) {
                throw new ArgumentNullException("bindingOperations", "[NullGuard] bindingOperations is null.");
            }
            if (appStatus == null) {
                throw new ArgumentNullException("appStatus", "[NullGuard] appStatus is null.");
            }
            if (coldBootStatus == null) {
                throw new ArgumentNullException("coldBootStatus", "[NullGuard] coldBootStatus is null.");
            }
            if (remoteExperimentHelper == null) {
                throw new ArgumentNullException("remoteExperimentHelper", "[NullGuard] remoteExperimentHelper is null.");
            }
            if (appSettings == null) {
                throw new ArgumentNullException("appSettings", "[NullGuard] appSettings is null.");
            }
            _itemsLock = new object();
            _schedulesManager = schedulesManager;
            GlobalBackupTransferState = globalBackupTransferState;
            ScheduledBackupItemsViewModel = scheduledBackupItemsViewModel;
            OneTimeBackupItemsViewModel = oneTimeBackupItemsViewModel;
            _appStatus = appStatus;
            _coldBootStatus = coldBootStatus;
            _appSettings = appSettings;
            _remoteExperimentHelper = remoteExperimentHelper;
            // Items are ordered by their schedule record's CreatedDate, so an earlier-created
            // schedule sorts ahead of a later one. A null ScheduleRecord on the left compares as
            // smaller; otherwise a null on the right compares as larger.
            ScheduledBackupItems = new SortedObservableCollection<ScheduledBackupItem>(new ExpressionComparer<ScheduledBackupItem>((x, y) => x.ScheduleRecord == null ? -1 : y.ScheduleRecord == null ? 1
                                                                                              : x.ScheduleRecord.CreatedDate.CompareTo(y.ScheduleRecord.CreatedDate)));
            // The command is always executable, but only acts when its parameter is an
            // IBackupItem; any other parameter is ignored.
            SelectBackupCommand = new DelegateCommand(o => {
                                                          if (o is IBackupItem item) {
                                                              Select(item);
                                                          }
                                                      }, _ => true);
            // The collection is registered on the main thread. This lets it be filled from Load,
            // which runs on a thread-pool thread, while the UI is bound to it.
            AppKit.NSApplication.SharedApplication.InvokeOnMainThread(() => {
                                   bindingOperations.EnableCollectionSynchronization(ScheduledBackupItems, _itemsLock);
                               });
            // The subscription is kept so that Dispose can stop change events.
            _stateChangeSubscriptions = GlobalBackupTransferState.OnBackupStateChanged
                                                                 .Subscribe(OnBackupStateChanged);
            // Load runs on a thread-pool thread, so the constructor returns before the list is
            // filled.
            Task.Run(Load).ObserveFaults();
        }

        public IGlobalBackupTransferState GlobalBackupTransferState { get; }

        [CanBeNull] public OneTimeBackupItem OneTimeBackupItem {
            get { return _oneTimeBackupItem; }
            private set { this.RaiseAndSetIfChanged(ref _oneTimeBackupItem, value); }
        }

        public ObservableCollection<ScheduledBackupItem> ScheduledBackupItems { get; }

        /// <summary>
        /// Setting a non-null item also sets its Selected flag, but the previous item's flag is
        /// left alone; Select clears it by calling ClearSelection first.
        /// </summary>
        [CanBeNull] public IBackupItem SelectedItem {
            get { return _selectedItem; }
            set {
                this.RaiseAndSetIfChanged(ref _selectedItem, value);
                if (value != null)
                    _selectedItem.Selected = true;
            }
        }

        public ICommand SelectBackupCommand { get; }

        public OneTimeBackupItemsViewModel OneTimeBackupItemsViewModel { get; }

        public ScheduledBackupItemsViewModel ScheduledBackupItemsViewModel { get; }

        private Task Load()
        {
            // The flag is true only when the treatment string equals "T1"; any other treatment
            // leaves it false.
            _enableCxUploadSimplification = _remoteExperimentHelper.GetTreatment(_appSettings.EnableCXUploadSimplification) == "T1";
            try {
                // Held for the whole rebuild so that the bound collection is never read between
                // Clear and the last Add.
                lock (_itemsLock) {
                    ScheduledBackupItems.Clear();
                    // The keys are schedule ids, looped over from a ToArray copy. A transfer state
                    // whose id has no schedule record is skipped and gets no item.
                    foreach (var kv in GlobalBackupTransferState.ScheduledBackupTransferStates.ToArray()) {
                        var schedule = _schedulesManager.GetScheduleRecordById(kv.Key);
                        if (schedule != null) {
                            var item = new ScheduledBackupItem(schedule, kv.Value, _appStatus, _coldBootStatus);
                            ScheduledBackupItems.Add(item);

                            //trigger change in interval option so that we can force start the running schedules
                            if (!_enableCxUploadSimplification
                                || (_enableCxUploadSimplification && item.Interval.Option != IntervalOption.OneDay
                                                                  && item.Interval.Option != IntervalOption.Never))
                                App.EventService.Publish(new ChangeBackupIntervalOptionIntent() {
                                                                                                    Item = item,
                                                                                                    IntervalOption = IntervalOption.Immediate
                                                                                               });
                        }
                    }
                }

                // The one-time item is replaced only when its transfer state exists, and the old
                // item is disposed first. A null state leaves any existing item in place.
                if (GlobalBackupTransferState.OneTimeBackupTransferState != null) {
                    OneTimeBackupItem?.Dispose();
                    OneTimeBackupItem = new OneTimeBackupItem(GlobalBackupTransferState.OneTimeBackupTransferState, _appStatus, _coldBootStatus);
                }

            } catch (ObjectDisposedException) {
                // User managed to close desktop backup window while page is still loading
            } finally {
                // Runs even when the window closed mid-load, reporting however many items had been
                // added by then.
                App.AddBusinessMetric(BusinessMetrics.NumOfSchedules, ScheduledBackupItems.Count);
            }
            // The work is synchronous; returning a completed task fits the Func<Task> overload of
            // Task.Run.
            return Task.CompletedTask;
        }

        private void OnBackupStateChanged(BackupStateChange change)
        {
            // Clears the selection only when the removed item is the selected one, compared by
            // ScheduleId rather than by reference.
            void UnselectBackupItem(IBackupItem backupItemRemoved)
            {
                if (SelectedItem?.ScheduleId == backupItemRemoved.ScheduleId)
                    ClearSelection();
            }
            switch (change.ChangeType) {
                case ScheduleChangeType.Create: {
                    // "ManualUpload" is the fixed ScheduleId of OneTimeBackupItem and marks the
                    // one-time backup in change events.
                    if (change.ScheduleId == "ManualUpload") {
                        if (GlobalBackupTransferState.OneTimeBackupTransferState != null) {
                            OneTimeBackupItem?.Dispose();
                            OneTimeBackupItem = new OneTimeBackupItem(GlobalBackupTransferState.OneTimeBackupTransferState, _appStatus, _coldBootStatus);
                        }
                    } else {
                        // A new scheduled item is added only when both its transfer state and its
                        // schedule record exist. Unlike Load, this path publishes no Immediate
                        // interval intent.
                        if (GlobalBackupTransferState.ScheduledBackupTransferStates.TryGetValue(change.ScheduleId, out var scheduleState)) {
                            var schedule = _schedulesManager.GetScheduleRecordById(change.ScheduleId);
                            if (schedule == null)
                                return;

                            lock (_itemsLock) {
                                ScheduledBackupItems.Add(new ScheduledBackupItem(schedule, scheduleState, _appStatus, _coldBootStatus));
                            }
                        }
                    }
                    break;
                }
                case ScheduleChangeType.Modify: {
                    // The existing item is updated in place from the fresh record. A missing
                    // record or an id with no item in the list is ignored.
                    var schedule = _schedulesManager.GetScheduleRecordById(change.ScheduleId);
                    if (schedule == null)
                        return;

                    lock (_itemsLock) {
                        var item = ScheduledBackupItems.FirstOrDefault(x => x.ScheduleId == schedule.ScheduleId);
                        if (item == null)
                            break;

                        item.FromScheduleRecord(schedule);
                    }
                    break;
                }
                case ScheduleChangeType.Delete: {
                    // The selection is checked while the item still exists; the item is then
                    // disposed and the property cleared, which notifies bindings.
                    if (change.ScheduleId == "ManualUpload") {
                        if (OneTimeBackupItem != null)
                            UnselectBackupItem(OneTimeBackupItem);
                        OneTimeBackupItem?.Dispose();
                        OneTimeBackupItem = null;
                    } else {
                        lock (_itemsLock) {
                            // The selection is cleared and the item removed from the list before
                            // it is disposed, so the list never holds a disposed item.
                            var item = ScheduledBackupItems.FirstOrDefault(x => x.ScheduleId == change.ScheduleId);
                            if (item != null) {
                                UnselectBackupItem(item);
                                ScheduledBackupItems.Remove(item);
                                item.Dispose();
                            }
                        }
                    }
                    break;
                }
                default:
                    throw new ArgumentOutOfRangeException($"Unhandled Schedule Change Type - {change.ChangeType}");
            }
        }

        /// <summary>
        /// Reselecting the current item, compared by reference, returns early and reloads nothing.
        /// Otherwise the old selection is cleared and the new item selected. The one-time backups
        /// are loaded for the ManualUpload item, or the schedule's details for a
        /// ScheduledBackupItem; any other item type is only marked selected.
        /// </summary>
        public void Select(IBackupItem item)
        {
            if (item == null) {
                throw new ArgumentNullException("item", "[NullGuard] item is null.");
            }
            if (SelectedItem == item)
                return;
            ClearSelection();
            SelectedItem = item;
            if (SelectedItem?.ScheduleId == "ManualUpload") {
                OneTimeBackupItemsViewModel.LoadOneTimeBackups();
            } else if (SelectedItem is ScheduledBackupItem scheduledBackupItem)
                ScheduledBackupItemsViewModel.LoadSchedule(scheduledBackupItem);
        }

        public void ClearSelection()
        {
            // With nothing selected there is no flag to reset.
            if (SelectedItem == null)
                return;
            SelectedItem.Selected = false;
            SelectedItem = null;
        }

        /// <summary>
        /// The subscription is disposed first so no change event arrives while the list is cleared
        /// and the two child view models are disposed.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing) {
                _stateChangeSubscriptions?.Dispose();
                ScheduledBackupItems?.Clear();
                ScheduledBackupItemsViewModel?.Dispose();
                OneTimeBackupItemsViewModel?.Dispose();
            }
            base.Dispose(disposing);
        }
    }
}
