/*
 * Builds its rows through GetRecords, which asks the manual upload database only for file records
 * of the one-time schedule, optionally narrowed to a status. Upload status events of that schedule
 * are applied to the rows on the task pool scheduler while loading is not suspended. Each event
 * also refreshes the error count and banner, which are counted again from the database on every
 * read. A double-clicked row is revealed in Finder through an intent, and the banner's command
 * publishes an intent that opens the error window for this schedule.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows.Input;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.MultipartUpload;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.UI.DriveWindow
{
    /// <summary>
    /// The files of the one-time (drag-and-drop or menu) uploads, the ones of the "ManualUpload"
    /// schedule, kept current by their upload status events.
    /// </summary>
    public class OneTimeBackupItemsViewModel : TransferItemsViewModel
    {
        /// <summary>
        /// The schedule id both the database query and the event filter match on.
        /// </summary>
        public const string OneTimeScheduleId = "ManualUpload";

        private readonly IManualUploadDatabase _db;
        private readonly CompositeDisposable _scope = new CompositeDisposable();

        public OneTimeBackupItemsViewModel(IManualUploadDatabase db, IObservable<ICloudDriveEvent> events, IObservable<ITransferEvent> transferEvents,
            IObservable<IPerformanceEvent> performanceEvents, ISchedulers schedulers, IBindingOperations bindingOperations,
            IEventService eventService, IPartCoordinator partCoordinator)
            : base(db, events, performanceEvents, schedulers, bindingOperations, eventService, partCoordinator)
        {
            _db = db;
            // The command can always run; it names this schedule so the error window lists only
            // one-time uploads.
            ShowBackupErrorWindowCommand = new DelegateCommand(_ => EventService.Publish(new ShowBackupErrorWindowIntent(OneTimeScheduleId)), _ => true);

            // The filter runs before ObserveOn, so events that arrive while loading is suspended
            // are dropped, not queued for later.
            transferEvents
                .OfType<UploadStatusEvent>()
                .Where(e => !TransferItemsLoadSuspended && e.ScheduleId == OneTimeScheduleId)
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(e =>
                {
                    // The row is updated first, so the raised changes make bindings read the new
                    // counts from the database.
                    ApplyUpdate(e);
                    RaisePropertyChanged(nameof(ErrorCount));
                    RaisePropertyChanged(nameof(ErrorBannerMessage));
                })
                .WithScope(_scope);
        }

        public ICommand ShowBackupErrorWindowCommand { get; }

        /// <summary>
        /// Each read runs a count query; ErrorBannerMessage reads it again, so one event costs at
        /// least two queries.
        /// </summary>
        public int ErrorCount => _db.CountAll(OneTimeScheduleId, TargetType.File, new[] { TransferStatus.Errored });

        /// <summary>The plural message is for more than one error.</summary>
        public string ErrorBannerMessage => ErrorCount > 1
            ? Strings.clouddrive_desktop_errorbannerview_uploaderrorplural
            : Strings.clouddrive_desktop_errorbannerview_uploaderror;

        public void LoadOneTimeBackups() => UpdateDatabase();

        public override string ViewLinkText => Strings.clouddrive_desktop_statuswindow_scheduletab_revealinfinder;

        public override ViewModelAssociatedWith ViewModelAssociatedWith => ViewModelAssociatedWith.Backup;

        public override void ViewItem(IDisplayItem item)
        {
            // A null item or one without a path publishes nothing.
            if (string.IsNullOrEmpty(item?.FullPath))
            {
                return;
            }

            EventService.Publish(new ViewOnFileSystemIntent(item.FullPath));
        }

        public override TransferItem GetTransferItem(ITransferRecord transferRecord) => new UploadItem(transferRecord);

        protected override IReadOnlyCollection<ITransferRecord> GetRecords(TransferStatus? filter = null)
            => _db.GetAll(transferStatus: filter, filterScheduleId: true, scheduleId: OneTimeScheduleId, targetType: TargetType.File);

        protected override void Dispose(bool disposing)
        {
            // The subscription ends before the base is disposed, so no event is applied to a list
            // being torn down.
            _scope.Dispose();
            base.Dispose(disposing);
        }
    }
}
