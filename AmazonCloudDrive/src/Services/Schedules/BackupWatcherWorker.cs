/*
 * Watches the local folders of backup schedules and turns file system events into
 * BackupWatcherChange notifications for subscribers. Start checks each unpaused schedule, then
 * creates one watcher per normalized path, kept with its subscriptions in _subscriptionDictionary.
 * File events are published at once; folder events go into _backupFolderQueue; photo library
 * events are first debounced per path for five seconds and then queued. The run loop, woken by
 * _event or by the poll interval, dequeues one folder request per pass and publishes it as a
 * folder change. A watcher that errors or completes is rebuilt, and a path whose watcher cannot be
 * created is reported on WatcherOnErrorSubject.
 */
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Workers;
using JetBrains.Annotations;
using NullGuard;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;

namespace Amazon.CloudDrive.Services.Schedules {
    /// <summary>
    /// Runs in backup mode; the base RunLoopWorker drives RunLoop between Start and Stop.
    /// </summary>
    [RunContext(Mode = AppMode.Backup, Frequency = RunFrequency.Always)]
    public class BackupWatcherWorker : RunLoopWorker, IBackupWatcherService, IDisposable {
        /// <summary>
        /// Quiet period a photo library path must go without new requests before its scan request
        /// is queued.
        /// </summary>
        private static readonly TimeSpan FiveSeconds = TimeSpan.FromSeconds(5);

        private readonly IObservableFileSystemWatcherFactory _observableFileSystemWatcherFactory;
        private readonly ISchedulesManager _schedulesManager;
        private readonly IAutoSaveDatabase _autoSaveDatabase;
        private readonly IFileSystem _fileSystem;
        private readonly IFileSystemFilter _fileFilter;
        private readonly IPhotoLibraryService _photoLibraryService;
        private readonly IExternalDriveService _externalDriveService;
        private readonly IManualUploadDatabase _manualUploadDatabase;
        private readonly INodeService _nodeService;
        /// <summary>
        /// Wakes the run loop when work is queued or cancellation is requested; created signaled,
        /// so the first wait returns at once.
        /// </summary>
        private readonly AutoResetEvent _event;
        private readonly SubjectLite<BackupWatcherChange> _backupChangeSubject;
        private readonly SubjectLite<BackupWatcherError> _watcherOnErrorSubject;
        /// <summary>
        /// Shared input to the per-path debounce pipelines, fed only by photo library events.
        /// </summary>
        private readonly Subject<FolderEventRequest> _scanRequestsDebounceSubject;
        /// <summary>
        /// Keyed by the path in the form PathEx.NormalizePathWithoutTrailingSlash gives, so
        /// repeated add calls for one folder share one entry; the value pairs the watcher with the
        /// disposable holding its subscriptions.
        /// </summary>
        private readonly Dictionary<string, Tuple<IObservableFileSystemWatcher, IDisposable>> _subscriptionDictionary;
        /// <summary>
        /// Pending folder scans, always accessed under a lock on the queue itself because watcher
        /// callbacks and the run loop touch it from different threads.
        /// </summary>
        private readonly Queue<FolderEventRequest> _backupFolderQueue;

        /// <summary>
        /// Read on every idle wait, so a changed setting takes effect on the next pass; with a
        /// setting of 30 an idle loop rechecks the queue every 30 seconds.
        /// </summary>
        private TimeSpan PollInterval => TimeSpan.FromSeconds(AppSettings.BackupWatcherPollIntervalInSeconds);

        public BackupWatcherWorker(IAppSettings appSettings,
                                   TickTockTimer timer,
                                   ILogger logger,
                                   IObservableFileSystemWatcherFactory observableFileSystemWatcherFactory,
                                   ISchedulesManager schedulesManager,
                                   IAutoSaveDatabase autoSaveDatabase,
                                   IFileSystem fileSystem,
                                   IFileSystemFilter fileFilter,
                                   IPhotoLibraryService photoLibraryService,
                                   IExternalDriveService externalDriveService,
                                   IManualUploadDatabase manualUploadDatabase,
                                   INodeService nodeService)
                : base(appSettings, timer, logger) {
            if (appSettings == null) {
                throw new ArgumentNullException(nameof(appSettings));
            }

            if (timer == null) {
                throw new ArgumentNullException(nameof(timer));
            }

            if (logger == null) {
                throw new ArgumentNullException(nameof(logger));
            }

            if (observableFileSystemWatcherFactory == null) {
                throw new ArgumentNullException(nameof(observableFileSystemWatcherFactory));
            }

            if (schedulesManager == null) {
                throw new ArgumentNullException(nameof(schedulesManager));
            }

            if (autoSaveDatabase == null) {
                throw new ArgumentNullException(nameof(autoSaveDatabase));
            }

            if (fileSystem == null) {
                throw new ArgumentNullException(nameof(fileSystem));
            }

            if (fileFilter == null) {
                throw new ArgumentNullException(nameof(fileFilter));
            }

            if (photoLibraryService == null) {
                throw new ArgumentNullException(nameof(photoLibraryService));
            }
            
            if (externalDriveService == null) {
                throw new ArgumentNullException(nameof(externalDriveService));
            }
            
            if (manualUploadDatabase == null) {
                throw new ArgumentNullException(nameof(manualUploadDatabase));
            }
            
            if (nodeService == null) {
                throw new ArgumentNullException(nameof(nodeService));
            }

            _observableFileSystemWatcherFactory = observableFileSystemWatcherFactory;
            _schedulesManager = schedulesManager;
            _autoSaveDatabase = autoSaveDatabase;
            _fileSystem = fileSystem;
            _fileFilter = fileFilter;
            _photoLibraryService = photoLibraryService;
            _externalDriveService = externalDriveService;
            _manualUploadDatabase = manualUploadDatabase;
            _nodeService = nodeService;

            _event = new AutoResetEvent(true);
            _backupChangeSubject = new SubjectLite<BackupWatcherChange>();
            _watcherOnErrorSubject = new SubjectLite<BackupWatcherError>();
            _scanRequestsDebounceSubject = new Subject<FolderEventRequest>();
            _backupFolderQueue = new Queue<FolderEventRequest>();
            _subscriptionDictionary = new Dictionary<string, Tuple<IObservableFileSystemWatcher, IDisposable>>();
        }

        public override HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.ScheduleWatcher;

        public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric =>
                HealthMetrics.WorkerRestartedTooManyTimes.ScheduleWatcher;

        public override Action<Exception> UnhandledException { get; [return: AllowNull] set; }

        /// <summary>
        /// Paused schedules get no watcher at all. For the rest, the drive and destination checks
        /// run one schedule at a time before its watcher is added, and every watcher is set up
        /// before base.Start is awaited.
        /// </summary>
        public override async Task<bool> Start() {
            var schedules = _schedulesManager.ListSchedules();
            foreach (var schedule in schedules) {
                // Do not watch paused schedules
                if (schedule.IsPaused) {
                    App.Logger.Information("Skip add FileSystemWatcher for Schedule: " + schedule.LocalPath + " because it is Paused");
                    continue;
                }

                // Only schedules flagged with a missing external drive are rechecked; the watcher
                // below is added whatever the outcome.
                if (schedule.ErrorCode == ScheduleError.ExternalDriveMissing) {
                    HandleDisconnectedDevice(schedule);
                }

                // The destination check may go to the network, so it is awaited per schedule; a
                // deleted node only records an error and does not stop the watcher being added.
                if (!string.IsNullOrEmpty(schedule.DestinationNodeId)) {
                    await HandleMissingDestinationNode(schedule).ConfigureAwait(false);
                }
                
                AddFileSystemWatcherForPath(schedule.LocalPath);
            }

            return await base.Start().ConfigureAwait(false);
        }

        /// <summary>
        /// Subscriptions are disposed before their watcher so no callback runs against a disposed
        /// watcher; the values are copied with ToList before the loop. Clearing the dictionary lets
        /// a later Start add the same paths again.
        /// </summary>
        public override Task<bool> Stop() {
            lock (_subscriptionDictionary) {
                _subscriptionDictionary.Values.ToList().ForEach(i => {
                    i.Item2.Dispose();
                    i.Item1.Dispose();
                });
                _subscriptionDictionary.Clear();
            }

            return base.Stop();
        }

        protected override async Task RunLoop(CancellationToken cancellationToken) {
            // Setting the event on cancellation releases a pending WaitOne, so the loop notices
            // cancellation at once instead of after a full poll interval.
            using (cancellationToken.Register(() => _event.Set())) {
                while (true) {
                    if (cancellationToken.IsCancellationRequested) {
                        return;
                    }

                    // Only the count is read under the lock; the lock is released before
                    // RunLoopTask takes it again.
                    var hasWork = false;
                    lock (_backupFolderQueue) {
                        hasWork = _backupFolderQueue.Count > 0;
                    }

                    if (hasWork) {
                        try {
                            await RunLoopTask(cancellationToken).ConfigureAwait(false);
                        } catch (OperationCanceledException ex) {
                            App.Logger.Warning(ex, "BackupWatcherWorker Stopped");
                            return;
                        }
                    } else {
                        // Because the event is auto-reset, a Set made while a request was being
                        // handled stays signaled and makes this wait return immediately.
                        _event.WaitOne(PollInterval);
                    }
                }
            }
        }

        /// <summary>
        /// Handles exactly one queued request per call, so a long queue is drained one pass of the
        /// loop at a time. Dequeue cannot find the queue empty here: RunLoop saw it non-empty, and
        /// the only dequeue is in this method.
        /// </summary>
        private Task RunLoopTask(CancellationToken cancellationToken) {
            cancellationToken.ThrowIfCancellationRequested();

            lock (_backupFolderQueue) {
                var scanRequest = _backupFolderQueue.Dequeue();
                // OnNext runs inside the queue lock, so subscribers execute while the lock is held
                // and watcher callbacks trying to enqueue wait until they return.
                _backupChangeSubject.OnNext(new BackupWatcherChange {
                    TargetType = TargetType.Folder,
                    BackupRecord = scanRequest.Record,
                    FileSystemPath = scanRequest.Path
                });
            }

            return Task.CompletedTask;
        }

        public IObservable<BackupWatcherChange> BackupChangedSubject => _backupChangeSubject;

        public IObservable<BackupWatcherError> WatcherOnErrorSubject => _watcherOnErrorSubject;

        /// <summary>
        /// A path that is already watched is ignored. If creating the watcher fails with
        /// FileNotFoundException or ArgumentException, a LocalFolderNotFound error is published and
        /// no entry is stored, so a later call can try again; other exceptions reach the caller.
        /// </summary>
        public void AddFileSystemWatcherForPath(string path) {
            if (path == null) {
                throw new ArgumentNullException(nameof(path));
            }

            path = PathEx.NormalizePathWithoutTrailingSlash(path);

            lock (_subscriptionDictionary) {
                if (_subscriptionDictionary.ContainsKey(path)) {
                    return;
                }

                IObservableFileSystemWatcher watcher = null;
                try {
                    watcher = _observableFileSystemWatcherFactory.CreateWatcher(path);
                } catch (Exception ex) when (ex is FileNotFoundException || ex is ArgumentException) {
                    _watcherOnErrorSubject.OnNext(new BackupWatcherError {
                            ErrorCode = ScheduleError.LocalFolderNotFound,
                            Path = path
                    });
                    Logger.Error(ex, $"Failed to setup watcher on path='{path}'");
                    return;
                }

                var subscriptions = new CompositeDisposable();

                // Subscribe to FileSystemChanged
                watcher.Changed
                    .Subscribe(
                        onNext: fileEvent => { HandleFileSystemChange(fileEvent, path); },
                        onError: e => UnhandledException?.Invoke(e),
                        onCompleted: () => { ReplaceFileSystemWatcherForPath(path, watcher); })
                    .WithScope(subscriptions);

                // Subscribe to FileSystemWatcher Error
                watcher.Errored.Subscribe(_ => { ReplaceFileSystemWatcherForPath(path, watcher); })
                       .WithScope(subscriptions);

                // Groups requests by path, and a group closes once its throttle emits, which is
                // five seconds after the group's last request; LastAsync then yields that last
                // request. Requests at 0 s, 2 s and 4 s for one library produce a single request
                // at about 9 s. Every added path subscribes another such pipeline to the shared
                // subject, so the queue check below is what stops one request being queued more
                // than once.
                _scanRequestsDebounceSubject.GroupByUntil(
                                                    e => e.Path,
                                                    e => e,
                                                    grp => grp.Throttle(FiveSeconds))
                                            .SelectMany(x => x.LastAsync())
                                            .Subscribe(scanRequest => {
                                                lock (_backupFolderQueue) {
                                                    var fileSystemPath = scanRequest.Path;
                                                    // Skips the request when a queued path is a prefix
                                                    // of it, meaning the same or an enclosing path is
                                                    // already queued; the comparison is ordinal and so
                                                    // case-sensitive.
                                                    if (!_backupFolderQueue.Any(x => fileSystemPath.StartsWith(x.Path, StringComparison.Ordinal))) {
                                                        App.Logger.Debug("Enqueing scan for {request}", scanRequest.Path);
                                                        _backupFolderQueue.Enqueue(scanRequest);
                                                        _event.Set();
                                                    }
                                                }
                                            })
                                            .WithScope(subscriptions);

                // Stored only after every subscription exists; the tuple is what Stop and
                // RemoveFileSystemWatcherForPath dispose.
                _subscriptionDictionary.Add(path, new Tuple<IObservableFileSystemWatcher, IDisposable>(watcher, subscriptions));
            }
        }

        /// <summary>
        /// Disposes subscriptions, then the watcher, and forgets the entry; an unwatched path is a
        /// no-op. Requests already queued for that path are kept.
        /// </summary>
        public void RemoveFileSystemWatcherForPath(string path) {
            if (path == null) {
                throw new ArgumentNullException(nameof(path));
            }
            
            path = PathEx.NormalizePathWithoutTrailingSlash(path);

            lock (_subscriptionDictionary) {
                if (_subscriptionDictionary.ContainsKey(path)) {
                    _subscriptionDictionary[path].Item2.Dispose();
                    _subscriptionDictionary[path].Item1.Dispose();
                    _subscriptionDictionary.Remove(path);
                }
            }
        }

        /// <summary>
        /// Only rebuilds when the stored watcher is the one that reported, so a late callback from
        /// a watcher that was already replaced or removed cannot tear down its successor. Monitor
        /// locks are re-entrant, so calling Remove and Add while holding the lock works.
        /// </summary>
        private void ReplaceFileSystemWatcherForPath(string path, IObservableFileSystemWatcher watcher) {
            lock (_subscriptionDictionary) {
                if (_subscriptionDictionary.TryGetValue(path, out var entry) && entry.Item1 == watcher) {
                    RemoveFileSystemWatcherForPath(path);
                    AddFileSystemWatcherForPath(path);
                }
            }
        }

        /// <summary>
        /// Delete and any other change types are dropped at the start.
        /// </summary>
        private void HandleFileSystemChange(FileSystemEvent fileEvent, string backupPath) {
            //Only Modify,Create, Rename and Move events are handled.
            if (fileEvent.ChangeType != ChangeType.Move && fileEvent.ChangeType != ChangeType.Rename &&
                fileEvent.ChangeType != ChangeType.Create && fileEvent.ChangeType != ChangeType.Modify) {
                return;
            }

            // A path that no longer exists, for example one deleted right after the event, is
            // dropped, as is any path the filter ignores; an IOException during these checks is
            // logged and the event dropped.
            try {
                if (!_fileSystem.Exists(fileEvent.FullPath)) {
                    return;
                }

                Logger.Debug("{filePath} exists - continue processing", fileEvent.FullPath);

                if (_fileFilter.IsIgnored(fileEvent.FullPath, true)) {
                    return;
                }
            } catch (IOException ex) {
                Logger.Error(ex, $"File event ignored: {fileEvent}");
                return;
            }

            // Looked up by the watched root, not the changed path; if no schedule matches, the
            // event is dropped.
            var record = _schedulesManager.GetScheduleRecordByPath(backupPath);

            if (record == null) {
                return;
            }

            //handle auto save download folders
            if (fileEvent.TargetType == TargetType.Folder && _autoSaveDatabase.GetAutoSaveRecordByLocalPath(fileEvent.FullPath, record.ScheduleId) != null) {
                return;
            }

            if (fileEvent.TargetType == TargetType.Folder) {
                lock (_backupFolderQueue) {
                    // The trailing slash makes the prefix check match whole folder names only: a
                    // queued "C:\A\" covers "C:\A\B\" but not "C:\AB\".
                    var fileSystemPath = PathEx.NormalizePathWithTrailingSlash(fileEvent.FullPath);

                    // Already covered by a queued ancestor or by the same folder; queued
                    // descendants of a new folder are left in place.
                    if (_backupFolderQueue.Any(x => fileSystemPath.StartsWith(x.Path, StringComparison.Ordinal))) {
                        return;
                    }

                    _backupFolderQueue.Enqueue(new FolderEventRequest(fileSystemPath, record));
                    _event.Set();
                }

                return;
            }

            // Files inside a photo library are reported as a debounced scan of the whole library;
            // any other file is published as a file change at once, on the watcher's callback
            // thread.
            if (IsPhotoLibraryFileSystemEvent(fileEvent.FullPath, out var photoLibraryPath)) {
                _scanRequestsDebounceSubject.OnNext(new FolderEventRequest(photoLibraryPath, record));
            }
            else {
                _backupChangeSubject.OnNext(new BackupWatcherChange {
                        BackupRecord = record,
                        FileSystemPath = fileEvent.FullPath,
                        TargetType = TargetType.File
                });
            }
        }

        /// <summary>
        /// Returns the path itself when it is a library; otherwise the service decides and sets the
        /// library path.
        /// </summary>
        private bool IsPhotoLibraryFileSystemEvent(string filePath, out string photoLibraryPath) {
            if (_photoLibraryService.IsPhotoLibraryPath(filePath)) {
                photoLibraryPath = filePath;
                return true;
            }

            return _photoLibraryService.IsPhotoLibraryContent(filePath, out photoLibraryPath);
        }
        
        /// <summary>
        /// Schedules without a drive identifier are left alone. When the service returns details,
        /// the stored drive path is updated only if the drive state was persisted, and then the
        /// schedule's error is cleared, it is unpaused and its manual uploads are resumed; a null
        /// result leaves the schedule unchanged.
        /// </summary>
        private void HandleDisconnectedDevice(IScheduleRecord record) {
            if (string.IsNullOrEmpty(record.DriveIdentifier)) {
                return;
            }

            var driveDetail = _externalDriveService.HasExternalDriveChanged(record.DriveIdentifier, record.LocalPath);
            
            if (driveDetail != null) {
                var (driveDetails, hasDriveStatePersisted) = driveDetail;

                if (hasDriveStatePersisted) {
                    _schedulesManager.UpdateExternalDrivePath(record, driveDetails);
                }
                
                _schedulesManager.SaveScheduleRecord(record, ScheduleError.None);
                _schedulesManager.UpdateSchedulePauseState(record, false);
                _manualUploadDatabase.ResumeUploadsForSchedule(record.ScheduleId);
            }
        }

        /// <summary>
        /// Looks in the database first and asks the network only when the node is not found there;
        /// a deleted destination is saved on the schedule as DestinationNodeNotAvailable.
        /// </summary>
        private async Task HandleMissingDestinationNode(IScheduleRecord backup) {
            var isScheduleNodeDeleted = await _nodeService
                .IsNodeDeleted(backup.DestinationNodeId, NodeSource.NetworkIfNotInDatabase)
                .ConfigureAwait(false);
            
            if (isScheduleNodeDeleted) {
                _schedulesManager.SaveScheduleRecord(backup, ScheduleError.DestinationNodeNotAvailable);
            }
        }
        
        public void Dispose() {
            Dispose(true);
        }

        /// <summary>
        /// Releases only the wake event and the debounce subject; watchers and their subscriptions
        /// are released by Stop.
        /// </summary>
        protected virtual void Dispose(bool disposing) {
            if (disposing) {
                _event?.Dispose();
                _scanRequestsDebounceSubject.Dispose();
            }
        }

        /// <summary>
        /// Immutable pair of a folder or library path and the schedule it belongs to.
        /// </summary>
        private class FolderEventRequest {
            public FolderEventRequest(string path, IScheduleRecord record) {
                Path = path;
                Record = record;
            }

            public string Path { get; }

            public IScheduleRecord Record { get; }
        }
    }
}
