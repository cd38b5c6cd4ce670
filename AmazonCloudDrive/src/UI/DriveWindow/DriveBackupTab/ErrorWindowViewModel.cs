/*
 * Backs a window listing failed file uploads for one backup schedule, or for every schedule when
 * the id is null. Records come from the manual-upload database through GetRecords with the Failed
 * filter preset. Each row command (retry, dismiss, auto-fix) changes the database and then calls
 * ReloadData, which refreshes the list through the base class. WireEvents adds reloads on
 * retry-all and clear intents, on finished uploads and on "scan now" for this schedule, throttling
 * the noisy streams. The title names the schedule when its record can be found.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.DriveBackupTab
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;
    using System.Threading.Tasks;
    using System.Windows.Input;

    using Amazon.CloudDrive.Database;
    using Amazon.CloudDrive.Database.ManualUpload;
    using Amazon.CloudDrive.Diagnostics;
    using Amazon.CloudDrive.Helpers;
    using Amazon.CloudDrive.Resources;
    using Amazon.CloudDrive.Services;
    using Amazon.CloudDrive.Services.AutoFixError;
    using Amazon.CloudDrive.Services.Events;
    using Amazon.CloudDrive.Services.ManualUpload;
    using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
    using Amazon.CloudDrive.Services.Events.Models;
    using Amazon.CloudDrive.Services.MultipartUpload;
    using Amazon.CloudDrive.UI.Commands;
    using Amazon.CloudDrive.UI.Intents;

    using ReactiveUI;

    using Serilog;

    public class ErrorWindowViewModel : TransferItemsViewModel
    {
        #region Private Properties

        private readonly IManualUploadDatabase _db;
        private readonly IAutoSaveDatabase _autoSaveDb;

        private readonly IObservable<ICloudDriveEvent> _events;
        private readonly IObservable<ITransferEvent> _transferEvents;

        private readonly IAutoFixErrorService _autoFixErrorService;
        private readonly ISchedulesManager _schedulesManager;
        /// <summary>
        /// Holds the WireEvents subscriptions; Dispose ends them.
        /// </summary>
        private readonly CompositeDisposable _scope;
        /// <summary>
        /// A null or empty id skips the schedule lookup in CreateTitle; the same value is passed as
        /// the schedule filter to the database.
        /// </summary>
        private readonly string? _scheduleId;
        private string? _title;
        #endregion Private Properties

        /// <summary>
        /// The list of one schedule's failed uploads (null: every schedule); the window service
        /// creates it with the schedule id of the window.
        /// </summary>
        public ErrorWindowViewModel(string? scheduleId, IManualUploadDatabase db, IAutoSaveDatabase autoSaveDb,
            IObservable<ICloudDriveEvent> events, IObservable<ITransferEvent> transferEvents, IObservable<IPerformanceEvent> performanceEvents,
            ISchedulers schedulers, IBindingOperations bindingOperations, IEventService eventService, IPartCoordinator partCoordinator,
            IAutoFixErrorService autoFixErrorService, ISchedulesManager schedulesManager)
            : base(db, events, performanceEvents, schedulers, bindingOperations, eventService, partCoordinator)
        {
            this._scheduleId = scheduleId;
            this._db = db;
            this._autoSaveDb = autoSaveDb;
            this._events = events;
            this._transferEvents = transferEvents;
            this._autoFixErrorService = autoFixErrorService;
            this._schedulesManager = schedulesManager;
            this._scope = new CompositeDisposable();

            // Retry-all publishes an intent instead of touching the database; the reload comes
            // from WireEvents, which reacts to any RetryErroredUploadsIntent on the events stream
            // without checking its schedule id.
            this.RetryErroredUploadsCommand = new DelegateCommand(_ => eventService.Publish(new RetryErroredUploadsIntent(this._scheduleId)), _ => true);
            // Row commands expect the upload id as a boxed long; any other parameter type makes
            // the cast throw. No command is ever disabled, since every CanExecute returns true.
            this.RetryErroredRecordCommand = new DelegateCommand(id => this.RetryErroredRecord((long)id), _ => true);
            this.DismissRecordCommand = new DelegateCommand(id => this.RunDbCommand((long)id, this._db.SkipUploadRecord), _ => true);
            // The list reloads only when the record exists and the service reports a successful
            // fix; otherwise the row stays as it is.
            this.FixErrorCommand = new DelegateCommand(id =>
            {
                var record = this._db.GetUploadRecordById((long)id);
                if (record != null && this._autoFixErrorService.TryFixError(record))
                {
                    this.ReloadData();
                }
            }, _ => true);

            // The window starts filtered to failed uploads, and the title is built before the
            // event wiring.
            this.SelectedFilter = TransferItemFilter.Failed;
            this.Title = this.CreateTitle();
            this.WireEvents();
        }

        /// <summary>
        /// Runs on the thread pool. Metrics are recorded for every retry attempt, even when the
        /// record is already gone.
        /// </summary>
        private void RetryErroredRecord(long uploadId)
        {
            Task.Run(() =>
            {
                App.AddBusinessMetric(BusinessMetrics.ErrorWindowRetry);
                App.AddHealthMetric(HealthMetrics.ErrorWindow.Retry);
                var record = this._db.GetUploadRecordById(uploadId);

                // Records of ContentType.Other are deleted rather than retried. For uploads
                // outside "ManualUpload", the auto-save record with the same path and schedule is
                // deleted too. A null record fails this pattern and reaches the else branch, where
                // RunDbCommand ignores it.
                if (record is { ContentType: ContentType.Other })
                {
                    this._db.DeleteUploadRecord(record);

                    if (record.ScheduleId != "ManualUpload")
                    {
                        var autosaveRecord = this._autoSaveDb.GetAutoSaveRecordByLocalPath(record.Path, record.ScheduleId);
                        this._autoSaveDb.DeleteAutoSaveRecord(autosaveRecord);
                    }

                    this.ReloadData();
                }
                else
                {
                    this.RunDbCommand(uploadId, this._db.RetryErroredRecord);
                }

                return Task.CompletedTask;
            }).ObserveFaults();
        }

        /// <summary>
        /// Shared by dismiss and single retry: looks up the record and returns quietly if it no
        /// longer exists. Otherwise it applies the database function with the current time, ignores
        /// its int result and reloads.
        /// </summary>
        private void RunDbCommand(long uploadId, Func<UploadRecord, DateTimeOffset, int> dbFunction)
        {
            var uploadRecord = this._db.GetUploadRecordById(uploadId);

            if (uploadRecord == null)
            {
                return;
            }

            dbFunction(uploadRecord, DateTimeOffset.Now);
            this.ReloadData();
        }

        private void WireEvents()
        {
            // A single reload stream. Retry-all intents reload at once. Upload status events at
            // Completed or a later enum value reload after 2 quiet seconds, so a burst of
            // finishing uploads yields one reload. Clear-completed intents wait for 5 quiet
            // seconds.
            this._events
                .OfType<RetryErroredUploadsIntent>()
                .ToUnit()
                .Merge(this._transferEvents
                    .OfType<UploadStatusEvent>()
                    .Where(e => e.Status >= TransferStatus.Completed)
                    .Throttle(TimeSpan.FromSeconds(2))
                    .ToUnit())
                .Merge(this._events
                    .OfType<ClearCompletedUploadsIntent>()
                    .Throttle(TimeSpan.FromSeconds(5))
                    .ToUnit())
                .Subscribe(_ => this.ReloadData())
                .WithScope(this._scope);

            // "Scan now" reloads only for intents whose item carries this window's schedule id;
            // with a null id, that means only items whose ScheduleId is null.
            this._events
                .OfType<ScanAndUploadNowScheduleIntent>()
                .Where(intent => intent.Item.ScheduleId == this._scheduleId)
                .Throttle(TimeSpan.FromSeconds(2))
                .Subscribe(_ => this.ReloadData())
                .WithScope(this._scope);
        }
        #region UI Commands

        public string? Title
        {
            get => this._title;
            set => this.RaiseAndSetIfChanged(ref this._title, value);
        }

        public ICommand RetryErroredUploadsCommand { get; }
        public ICommand RetryErroredRecordCommand { get; }
        public ICommand DismissRecordCommand { get; }
        public ICommand FixErrorCommand { get; }
        #endregion UI Commands

        /// <summary>
        /// The public refresh entry point; it only forwards to the base UpdateDatabase.
        /// </summary>
        public void ReloadData()
        {
            this.UpdateDatabase();
        }

        /// <summary>
        /// An id whose record exists yields the title format filled with the display name that
        /// ScheduledBackupItem builds from the record. A null, empty or unknown id yields the
        /// one-time backup title instead.
        /// </summary>
        private string CreateTitle()
        {
            string scheduleName = Strings.clouddrive_desktop_backup_onetimebackupitem_title;

            // If we have a scheduleId, then try to find a schedule to populate the title,
            // this will work for scheduled backups; and scheduled backups that support
            // error identification/reporting
            var schedule = default(IScheduleRecord);
            if(!string.IsNullOrEmpty(this._scheduleId))
            {
                schedule = this._schedulesManager.GetScheduleRecordById(this._scheduleId);
            }

            if(schedule != null)
            {
                var item = new ScheduledBackupItem(schedule.LocalPath);
                item.FromScheduleRecord(schedule);
                scheduleName = item.Name;
            }

            return string.Format(Strings.clouddrive_desktop_errorwindow_titleformat, scheduleName);
        }

        #region DriveWindow ViewModel Overrides

        public override string ViewLinkText => string.Empty;

        /// <summary>
        /// Opening an item does nothing in this window, matching the empty link text above.
        /// </summary>
        public override void ViewItem(IDisplayItem? item)
        {
            // Nothing to do here
        }

        public override ViewModelAssociatedWith ViewModelAssociatedWith => ViewModelAssociatedWith.Backup;

        /// <summary>
        /// Each record becomes an UploadItem; a null record throws ArgumentNullException.
        /// </summary>
        public override TransferItem GetTransferItem(ITransferRecord transferRecord)
        {
            if (transferRecord == null)
            {
                throw new ArgumentNullException(nameof(transferRecord));
            }

            return new UploadItem(transferRecord);
        }

        /// <summary>
        /// Only file records are listed because of TargetType.File; the status filter comes from
        /// the caller in the base class.
        /// </summary>
        protected override IReadOnlyCollection<ITransferRecord> GetRecords(TransferStatus? filter = null)
        {
            return this._db
                       .GetAll(transferStatus: filter, scheduleId: this._scheduleId, targetType: TargetType.File);
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// _scope is disposed whether or not disposing is true.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this._scope.Dispose();
            base.Dispose(disposing);
        }

        #endregion Private Methods
    }

    /// <summary>
    /// A class to help us identify errors that can be auto fixable from our end and for which we can display a good/descriptive user facing CTA
    /// </summary>
    public static class AutoFixErrorHelper
    {
        /// <summary>
        /// Returns whether or not the error is one that could be fixed by the tool itself
        /// </summary>
        /// <param name="error"> The transfer error for which we are checking if it's auto fixable or fail</param>
        /// <returns>Returns true or false</returns>
        public static bool IsAutoFixable(TransferError error) => FixableErrors.ContainsKey(error);

        /// <summary>
        /// All the known auto fixable errors are handled by this dictionary. Key is the error enum and the value is the user facing call to action string
        /// </summary>
        public static readonly IDictionary<TransferError, string> FixableErrors = new Dictionary<TransferError, string>
                                                                                  {
                                                                                      { TransferError.CloudDriveOverQuota, Strings.clouddrive_desktop_errorwindow_overquotaerrorcta },
                                                                                      { TransferError.FileNotFound, Strings.clouddrive_desktop_errorwindow_notfounderrorcta },
                                                                                      { TransferError.FolderNotFound, Strings.clouddrive_desktop_errorwindow_notfounderrorcta }
                                                                                  };
    }
}
