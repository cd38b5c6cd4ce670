/*
 * Queues path scan requests and, on a background run loop, classifies each due path by comparing
 * the file on disk with its sync database record and stored metadata, publishing at most one
 * PathChange per scan through the Changed observable. Callers add requests with RequestScan, which
 * puts them in a set keyed by path under a lock and signals an AutoResetEvent. The loop wakes on
 * that signal, on the poll interval or on cancellation, takes out the requests whose start time
 * has passed, and scans them in parallel up to a queue limit read from settings. FileScanRequest
 * carries the input of a scan and PathChange its result.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Workers;
using Serilog;
using System;
using System.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync
{
    [RunContext(Mode = AppMode.Sync, Frequency = RunFrequency.Always)]
    public class FileScannerService : RunLoopWorker, IFileScannerService, IDisposable
    {
        /// <summary>
        /// Backs Changed; ScanPath pushes results into it, possibly from several parallel scans at
        /// once.
        /// </summary>
        private readonly Subject<PathChange> _changedSubject;
        private readonly AutoResetEvent _event;
        private readonly IFilesSyncMetadata _metadata;
        private readonly ISelectiveSyncService _selectiveSyncService;
        private readonly IFileSystem _fileSystem;
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        /// <summary>
        /// Pending requests, locked on the set itself. Equality is by Path only, so a request for a
        /// path that is already pending is not added and the earlier request's start time stands.
        /// </summary>
        private readonly HashSet<FileScanRequest> _requestPaths;
        /// <summary>
        /// Created lazily by GetQueues and kept for later calls.
        /// </summary>
        private Func<int> _queues;

        public FileScannerService(
            IAppSettings appSettings,
            TickTockTimer timer,
            ILogger logger,
            IFilesSyncDatabase filesSyncDatabase,
            IFilesSyncMetadata metadata,
            ISelectiveSyncService selectiveSyncService,
            IFileSystem fileSystem)
            : base(appSettings, timer, logger)
        {
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
            if (timer == null) throw new ArgumentNullException(nameof(timer));
            if (logger == null) throw new ArgumentNullException(nameof(logger));
            if (filesSyncDatabase == null) throw new ArgumentNullException(nameof(filesSyncDatabase));
            if (metadata == null) throw new ArgumentNullException(nameof(metadata));
            if (selectiveSyncService == null) throw new ArgumentNullException(nameof(selectiveSyncService));
            if (fileSystem == null) throw new ArgumentNullException(nameof(fileSystem));

            _filesSyncDatabase = filesSyncDatabase;
            _metadata = metadata;
            _selectiveSyncService = selectiveSyncService;
            _fileSystem = fileSystem;
            _changedSubject = new Subject<PathChange>();
            _requestPaths = new HashSet<FileScanRequest>();
            // Created signaled, so the first WaitOne in RunLoop returns at once instead of waiting
            // a full poll interval.
            _event = new AutoResetEvent(true);
        }

        /// <summary>
        /// Read from settings on every access, so each wait uses the current value.
        /// </summary>
        public TimeSpan PollInterval => TimeSpan.FromSeconds(AppSettings.FileScannerPollIntervalInSeconds);

        public override HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.FileScanner;
        
        public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.FileScanner;
        
        /// <summary>
        /// Set by the host and handed to ParallelAsync.ForEach as the handler for failures in
        /// ScanPath.
        /// </summary>
        public override Action<Exception> UnhandledException { get; set; }

        /// <summary>
        /// On first call, wraps the settings read in CacheHelper.CacheValue with a five-second span
        /// and stores the delegate. RunLoop passes this method itself as MaxDegreeOfParallelism, so
        /// the limit goes through this delegate rather than being fixed once.
        /// </summary>
        public int GetQueues() => (_queues ?? (_queues = CacheHelper.CacheValue(() => AppSettings.FileScannerMaxQueues, TimeSpan.FromSeconds(5))))();

        protected override async Task RunLoop(CancellationToken cancellationToken)
        {
            // Setting the event on cancellation wakes a WaitOne in progress, so the loop can
            // return without waiting out the poll interval.
            using (cancellationToken.Register(() => _event.Set()))
            {
                while (true)
                {
                    // With nothing pending, sleep until RequestScan signals or the poll interval
                    // ends, then loop again unless cancelled.
                    if (_requestPaths.Count == 0)
                    {
                        _event.WaitOne(PollInterval);

                        if (!cancellationToken.IsCancellationRequested)
                        {
                            continue;
                        }
                        return;
                    }

                    if (cancellationToken.IsCancellationRequested) break;

                    List<FileScanRequest> requests;
                    lock (_requestPaths)
                    {
                        var now = DateTimeOffset.Now;
                        // Only due requests are taken. For example, a request with Timestamp T and
                        // StartDelay of 10 s stays in the set until now reaches T + 10 s.
                        requests = _requestPaths.Where(x => x.StartTime <= now).ToList();
                        // The removal happens in the same lock as the selection, so a RequestScan
                        // for the same path after this point is stored as a new pending request.
                        requests.ForEach(x => _requestPaths.Remove(x));
                    }

                    try
                    {
                        // Cancellation ends the batch with OperationCanceledException, which is
                        // swallowed so the loop can reach its own cancellation checks.
                        await ParallelAsync.ForEach(requests, new ParallelAsyncOptions { MaxDegreeOfParallelism = GetQueues, CancellationToken = cancellationToken },
                            ScanPath, UnhandledException).ConfigureAwait(false);
                    }
                    catch (OperationCanceledException)
                    {
                    }
                }
            }
        }

        public IObservable<PathChange> Changed => _changedSubject;

        public void RequestScan(FileScanRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            // Always wakes the run loop.
            RequestScan(request, triggerRunLoop: true);
        }

        /// <summary>
        /// With triggerRunLoop false, the request waits for the next wake, from the poll interval
        /// or another signal. The finally block sets the event even if Add throws.
        /// </summary>
        public void RequestScan(FileScanRequest request, bool triggerRunLoop)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            try
            {
                lock (_requestPaths)
                {
                    _requestPaths.Add(request);
                }
            }
            finally
            {
                if (triggerRunLoop)
                {
                    _event.Set();
                }
            }
        }

        /// <summary>
        /// Runs synchronously and returns a completed task. The checks run in a fixed order, and
        /// the first one that matches decides the single change that is emitted. Some early
        /// returns, such as cancellation, missing source data or an unknown target type, emit
        /// nothing.
        /// </summary>
        private Task ScanPath(FileScanRequest request, CancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                return Task.FromResult(true);
            }

            var path = request.Path;

            var localFile = _fileSystem.GetPath(path);
            // A path that does not exist is treated as having no local file in the checks below.
            if (!localFile.Exists) localFile = null;

            FilesSyncRecord recordToCheck = null;
            var localRecord = _filesSyncDatabase.GetFileByLocalPath(path);

            // Neither a file on disk nor a database record exists, so the kind of change cannot be
            // told.
            if (localFile == null && localRecord == null)
            {
                _changedSubject.OnNext(new PathChange
                {
                    ChangeType = ChangeType.Unknown,
                    Path = path,
                    TargetType = TargetType.Unknown
                });

                return Task.FromResult(true);
            }

            // The file is on disk with no record, so it is reported as a Create with the disk's
            // target type.
            if (localFile != null && localRecord == null)
            {
                _changedSubject.OnNext(new PathChange
                {
                    ChangeType = ChangeType.Create,
                    Path = path,
                    TargetType = localFile.TargetType
                });

                return Task.FromResult(true);
            }

            if (localRecord != null)
            {
                // When source data is not available yet skip scanning for these files

                // if the record is not synced but already has a nodeId then its source data has not arrived yet
                var missingSourceData = localRecord.LastSynced == null && localRecord.NodeId != null;

                if (missingSourceData)
                {
                    // don't scan for these new-to-this-client node ids
                    // let the remote sync populate the targetsource first
                    return Task.FromResult(true);
                }
            }

            // Checking local file again due to backup tools showing delayed targetType info when this was originally opened. 
            var updatedLocalFile = _fileSystem.GetPath(path);
            // The path is read again. When its type is still unknown for any reason other than
            // NotFound, the scan is skipped without an event. A missing file gets through, so a
            // Delete can still be reported.
            if (updatedLocalFile.TargetType == TargetType.Unknown && updatedLocalFile.UnknownReason != TargetTypeUnknownReason.NotFound)
            {
                return Task.FromResult(true);
            }

            // A record exists but the file is gone.
            if (localFile == null && localRecord != null)
            {
                _changedSubject.OnNext(new PathChange
                {
                    ChangeType = ChangeType.Delete,
                    Path = path,
                    TargetType = TargetType.Unknown
                });

                return Task.FromResult(true);
            }

            // Records are looked up by id only when ValidateFileId accepts the stored metadata.
            // The lookup tries NodeId first and falls back to Uuid.
            var expectedFile = _metadata.Get(path);
            if (_metadata.ValidateFileId(expectedFile, path))
            {
                if (expectedFile.NodeId != null)
                {
                    recordToCheck = _filesSyncDatabase.GetFileByNodeId(expectedFile.NodeId);
                }

                if (recordToCheck == null && expectedFile.Uuid != null)
                {
                    recordToCheck = _filesSyncDatabase.GetFileByUuid(expectedFile.Uuid);
                }
            }

            // Every case with a null localFile or null localRecord has already returned, so both
            // are non-null from here.
            if (recordToCheck != null)
            {
                // This runs before the Move check, so a change of name within the same parent is
                // reported as a Rename. For example, an id record named x.txt under parent A, with
                // the path's record being y.txt under A, gives Rename. A different parent gives
                // Move.
                if (recordToCheck.LocalParentPath == localRecord.LocalParentPath && recordToCheck.LocalName != localRecord.LocalName)
                {
                    _changedSubject.OnNext(new PathChange
                    {
                        ChangeType = ChangeType.Rename,
                        Path = localFile.Path,
                        TargetType = localFile.TargetType
                    });

                    return Task.FromResult(true);
                }

                if (recordToCheck.LocalPath != localRecord.LocalPath)
                {
                    _changedSubject.OnNext(new PathChange
                    {
                        ChangeType = ChangeType.Move,
                        Path = localFile.Path,
                        TargetType = localFile.TargetType
                    });

                    return Task.FromResult(true);
                }
            }

            if (localRecord != null && localFile.TargetType == TargetType.File)
            {
                // A file counts as modified when its size differs or its modified time differs, as
                // compared by EqualToSeconds. Folders skip this check.
                if (localFile.Size != localRecord.Size || !localFile.ModifiedDate.EqualToSeconds(localRecord.ModifiedDate))
                {
                    _changedSubject.OnNext(new PathChange
                    {
                        ChangeType = ChangeType.Modify,
                        Path = localFile.Path,
                        TargetType = localFile.TargetType
                    });

                    return Task.FromResult(true);
                }
            }

            // This is reached only when the paths match. The id lookup found a record other than
            // the path's record, as compared by !=.
            if (localRecord != null && recordToCheck != null && recordToCheck != localRecord)
            {
                _changedSubject.OnNext(new PathChange
                {
                    ChangeType = ChangeType.Conflict,
                    Path = localFile.Path,
                    TargetType = localFile.TargetType
                });

                return Task.FromResult(true);
            }

            // The path is unchanged but excluded by selective sync.
            if (!_selectiveSyncService.IsRecordSelected(localRecord))
            {
                _changedSubject.OnNext(new PathChange
                {
                    ChangeType = ChangeType.NotSelected,
                    Path = localFile.Path,
                    TargetType = localFile.TargetType
                });

                return Task.FromResult(true);
            }

            // Nothing differs, so None is emitted for the path.
            _changedSubject.OnNext(new PathChange
            {
                ChangeType = ChangeType.None,
                Path = localFile.Path,
                TargetType = localFile.TargetType
            });

            return Task.FromResult(true);
        }

        public void Dispose() => Dispose(true);

        /// <summary>
        /// Disposes the subject and the event only when called through Dispose().
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                _changedSubject?.Dispose();
                _event?.Dispose();
            }
        }
    }

    /// <summary>
    /// Equality and hash use Path alone, which lets the pending set drop duplicate requests for a
    /// path.
    /// </summary>
    public class FileScanRequest
    {
        public FileScanRequest(string path)
        {
            Path = path;
            // Fixed at construction. StartDelay can be set afterwards and moves StartTime.
            Timestamp = DateTimeOffset.Now;
        }

        public DateTimeOffset Timestamp { get; }
        public TimeSpan StartDelay { get; set; }

        public DateTimeOffset StartTime => Timestamp + StartDelay;
        public string Path { get; }

        public bool Equals(FileScanRequest other)
        {
            // A null argument throws ArgumentNullException rather than returning false.
            if (other == null) throw new ArgumentNullException(nameof(other));
            if (ReferenceEquals(this, other)) return true;
            // string.Equals here is ordinal, so paths that differ only in case count as different
            // requests.
            return string.Equals(Path, other.Path);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) throw new ArgumentNullException(nameof(obj));
            if (ReferenceEquals(this, obj)) return true;
            if (obj.GetType() != GetType()) return false;
            return Equals((FileScanRequest)obj);
        }

        /// <summary>
        /// Matches Equals; a null Path hashes to 0.
        /// </summary>
        public override int GetHashCode() => Path?.GetHashCode() ?? 0;
    }

    /// <summary>
    /// The result of one scan. ScanPath sets ChangeType, Path and TargetType but leaves NodeId
    /// unset.
    /// </summary>
    public class PathChange
    {
        /// <summary>
        /// Static, so it is the same for every instance.
        /// </summary>
        public static EventSource EventSource => EventSource.FileSystemWalker;
        public ChangeType ChangeType { get; set; }
        [CanBeNull]
        public string NodeId { get; set; }
        public string Path { get; set; }
        public TargetType TargetType { get; set; }

        /// <summary>
        /// For example, ChangeType Create with Path a.txt gives: path was Create "a.txt" (received
        /// from FileSystemWalker).
        /// </summary>
        public override string ToString() => $"path was {ChangeType} \"{Path}\" (received from {EventSource})";
    }
}
