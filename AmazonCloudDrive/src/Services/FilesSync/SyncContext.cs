/*
 * Drives one sync pass. GetRunnableOperations lazily reads the waiting records and asks the
 * resolver for each record's operation. It completes on the spot the operations already resolved,
 * skips those that conflict with a running operation, and marks the rest Processing before
 * yielding them wrapped with this context. Running operations register through TrySetRunning and
 * claim transfer capacity through the slot methods. The running list and the two semaphores are
 * the state shared between operations that run in parallel, and Dispose stops the enumeration at
 * the next record.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Amazon.CloudDrive.Services.FilesSync.SyncResolver;
using Serilog;

namespace Amazon.CloudDrive.Services.FilesSync
{
    /// <summary>
    /// One pass of the sync worker: hands out an operation for each waiting record (parents before
    /// children, as the records come ordered by local path and only children of synced folders),
    /// keeps two operations on the same item from running together and limits the transfers that
    /// run at once.
    /// </summary>
    public class SyncContext : ISyncContext
    {
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private readonly IResolver _resolver;
        private readonly ILogger _logger;
        /// <summary>
        /// Operations currently running. Every read and write takes a lock on this list, because
        /// operations register and finish on different threads.
        /// </summary>
        private readonly List<Operation> _running = new List<Operation>();
        private readonly SemaphoreSlim _uploadSlots;
        private readonly SemaphoreSlim _downloadSlots;
        /// <summary>
        /// Cancelled by Dispose. It stops the record loop and is passed to the resolver calls made
        /// while enumerating.
        /// </summary>
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();

        public SyncContext(IFilesSyncDatabase filesSyncDatabase, ICloudDriveDatabase cloudDriveDatabase, IResolver resolver, IAppSettings appSettings, ILogger logger)
        {
            _filesSyncDatabase = filesSyncDatabase ?? throw new ArgumentNullException(nameof(filesSyncDatabase));
            _cloudDriveDatabase = cloudDriveDatabase ?? throw new ArgumentNullException(nameof(cloudDriveDatabase));
            _resolver = resolver ?? throw new ArgumentNullException(nameof(resolver));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));

            // Uploads and downloads each get the configured connection limit, with a minimum of 1.
            // A setting of 4 allows four uploads and four downloads at once, while 0 or a negative
            // value allows one of each.
            var transfers = Math.Max(1, appSettings.MaxNumberOfConcurrentNetworkConnections);
            _uploadSlots = new SemaphoreSlim(transfers);
            _downloadSlots = new SemaphoreSlim(transfers);
        }

        /// <summary>
        /// The check and the add share one lock, so two conflicting operations cannot both be
        /// registered. The returned disposable removes the operation again and is held for the
        /// length of the run. On false nothing is registered and running is null.
        /// </summary>
        public bool TrySetRunning(Operation operation, out IDisposable running)
        {
            if (operation == null) throw new ArgumentNullException(nameof(operation));

            lock (_running)
            {
                if (_running.Any(r => r.IsConflictingOperation(operation)))
                {
                    running = null;
                    return false;
                }

                _running.Add(operation);
            }

            running = Disposable.Create(() =>
            {
                lock (_running)
                {
                    _running.Remove(operation);
                }
            });
            return true;
        }

        /// <summary>
        /// Both kinds share TryGetSlot. A slot stays taken until its disposable is disposed.
        /// </summary>
        public bool TryGetDownloadSlot(out IDisposable downloadSlot) => TryGetSlot(_downloadSlots, out downloadSlot);

        public bool TryGetUploadSlot(out IDisposable uploadSlot) => TryGetSlot(_uploadSlots, out uploadSlot);

        /// <summary>
        /// After an operation ran, the item is resolved when the resolver, asked again with the
        /// node it left as the last synced one, has nothing more to do. A folder whose children are
        /// still to sync has done its part: it only waits for them, as a synced folder does.
        /// </summary>
        public async Task<bool> IsResolved(Operation operation, CancellationToken cancellationToken)
        {
            if (operation == null) throw new ArgumentNullException(nameof(operation));

            // The node passed as both current and last-synced tells the resolver that the cloud
            // side now matches what was just synced.
            var next = await _resolver.GetOperation(operation.CloudNode, operation.CloudNode, operation.FileRecord,
                new SyncEvent { EventSource = EventSource.OperationFinished, Timestamp = DateTimeOffset.Now },
                cancellationToken).ConfigureAwait(false);

            // A folder record whose follow-up is exactly a SetStatusToWaitingOperation still
            // counts as resolved. Because the type check is exact, a subclass such as
            // SelectFolderOperation as the follow-up does not qualify.
            return next == null || _resolver.IsResolved(next)
                   || (next.GetType() == typeof(SetStatusToWaitingOperation) && operation.FileRecord?.TargetType == TargetType.Folder);
        }

        public bool IsInConflictWithRunningOperation(Operation operation, bool cancelAndRescanOnConflict = false)
        {
            if (operation == null) throw new ArgumentNullException(nameof(operation));

            Operation running;
            lock (_running)
            {
                // Only the first conflicting running operation found is acted on.
                running = _running.FirstOrDefault(r => r.IsConflictingOperation(operation));
            }

            if (running == null)
            {
                return false;
            }

            // Only with the flag does a conflict affect the running operation. By default it is
            // just reported, which is how EnumerateRunnableOperations uses it to skip a record.
            if (cancelAndRescanOnConflict)
            {
                // The running operation rescans what conflicted with it once it finishes.
                if (running.ShouldCancelBecauseOfOperation(operation))
                {
                    running.Cancel();
                }

                running.AddConflict(operation);
            }

            return true;
        }

        public IParallelEnumerator<RunnableOperation> GetRunnableOperations()
        {
            // Nothing is read until the wrapper first pulls an item, and each record is resolved
            // only when it is reached.
            return new ParallelEnumeratorWrapper<RunnableOperation>(EnumerateRunnableOperations());
        }

        public void Dispose()
        {
            _cancellation.Cancel();
            _cancellation.Dispose();
        }

        private IEnumerable<RunnableOperation> EnumerateRunnableOperations()
        {
            // Reads only Waiting records that are retriable as of now and whose parents are
            // synced.
            var records = _filesSyncDatabase.GetAll(
                retriableBefore: DateTimeOffset.Now,
                filter: SyncStatus.Waiting,
                onlyChildrenOfSynced: true);

            foreach (var record in records)
            {
                if (_cancellation.IsCancellationRequested)
                {
                    yield break;
                }

                var operation = GetOperation(record);
                if (operation == null)
                {
                    continue;
                }

                // An operation the resolver already counts as resolved is completed here and never
                // yielded. Its result is discarded.
                if (_resolver.IsResolved(operation))
                {
                    operation.Complete(true, out _);
                    continue;
                }

                // A record that conflicts with a running operation is left Waiting for a later
                // pass, and the running operation is not touched.
                if (IsInConflictWithRunningOperation(operation))
                {
                    continue;
                }

                // The record is marked Processing just before it is handed out.
                _filesSyncDatabase.SetProcessing(record, DateTimeOffset.Now);
                yield return new RunnableOperation(operation, this);
            }
        }

        private Operation GetOperation(FilesSyncRecord record)
        {
            try
            {
                // The cloud database holds the node as it is now, the sync database as it was when
                // the item was last synced.
                var cloudNode = record.NodeId == null ? null : _cloudDriveDatabase.GetNodeByNodeId(record.NodeId);
                var lastSyncNode = record.NodeId == null ? null : _filesSyncDatabase.GetNodeByNodeId(record.NodeId);
                var syncEvent = new SyncEvent { EventSource = EventSource.Database, Timestamp = DateTimeOffset.Now };

                // This blocks on the resolver because an iterator cannot await. A cancelled token
                // throws out of the enumeration instead of being logged.
                return _resolver.GetOperation(cloudNode, lastSyncNode, record, syncEvent, _cancellation.Token)
                    .GetAwaiter().GetResult();
            }
            catch (Exception e) when (e is not OperationCanceledException)
            {
                // Any failure other than cancellation is logged and the record skipped, so one bad
                // record does not end the pass.
                _logger.Error(e, "could not resolve an operation for {record}", record);
                return null;
            }
        }

        private static bool TryGetSlot(SemaphoreSlim slots, out IDisposable slot)
        {
            // Wait(0) never blocks: with no free slot, the call fails at once.
            if (!slots.Wait(0))
            {
                slot = null;
                return false;
            }

            // Rx runs the release only on the first Dispose, so a slot is given back once even if
            // disposed twice.
            slot = Disposable.Create(() => slots.Release());
            return true;
        }
    }
}
