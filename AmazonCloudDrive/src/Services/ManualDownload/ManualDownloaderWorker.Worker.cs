/*
 * Queues Cloud Drive nodes for download and drains that queue in a background run loop.
 * DownloadNodes and DownloadNonMediaNodes walk the requested nodes recursively, write one
 * DownloadRecord per file and folder to the manual download database, then signal the
 * AutoResetEvent. RunLoop wakes on that event, on cancellation or after PollInterval, and feeds
 * pending records through ParallelAsync.ForEach into DownloadNode, which runs the
 * ManualDownloadCommand and stores the resulting status. Batch identity lives in the database: a
 * batch opens when none is in progress and closes when no records remain and no walk is running.
 * Pause, Interrupt and Stop wait for the _transferring flag to clear, then reset unfinished
 * records to waiting so a later Start picks them up.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualDownload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Helpers.SupportedContentTypes;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.Workers;
using Serilog.Events;
using Amazon.CloudDrive.Services.CloudDrive;

namespace Amazon.CloudDrive.Services.ManualDownload
{
	public class ManualDownloaderWorker :
		RunLoopWorker,
		IManualDownloadService,
		IDisposable,
		IPausableWorker,
		IWorker,
		IRefreshableWorker
	{
		private readonly ManualDownloadCommand _command;
		private readonly ICustomerSettings _customerSettings;
		private readonly INodeService _nodeService;
		private readonly IManualDownloadDatabase _db;
		private readonly DownloadDestinationMapper _destinationMapper;
		private readonly AutoResetEvent _event;
		private readonly IEventService _eventService;
		private readonly IHealthMetricService _healthMetricService;
		private readonly Serilog.ILogger _logger;
		private readonly IFileSystem _fileSystem;
		private readonly CompositeDisposable _scope;
		private readonly IDownloadFilesConflictResolver _conflictResolver;
		/// <summary>
		/// Records finished without error in the current run-loop pass; parallel downloads
		/// increment it with Interlocked, and it is swapped to zero at the start and end of each
		/// pass.
		/// </summary>
		private long _currentTransferCompletedCount;
		/// <summary>
		/// True while RunLoop is inside a download pass; Pause, Interrupt and Stop poll it every
		/// 200 ms before resetting records.
		/// </summary>
		private bool _transferring;
		/// <summary>
		/// Latest aggregated worker state, pushed by the subscription set up in the constructor;
		/// DownloadNode refuses to start a record unless it is Running.
		/// </summary>
		private AggregatedWorkerState _globalState;

		public ManualDownloaderWorker(
			INodeService nodeService,
			IManualDownloadDatabase database,
			IAppSettings appSettings,
			ICustomerSettings customerSettings,
			Serilog.ILogger logger,
			IFileSystem fileSystem,
			ManualDownloadCommand command,
			IEventService eventService,
			TickTockTimer timer,
			IAppStatus appStatus,
			IHealthMetricService healthMetricService,
			IDownloadFilesConflictResolver conflictResolver
		)
			: base(appSettings, timer, logger)
		{
			// appSettings, timer and appStatus are checked but not stored; appStatus is only used
			// for the state subscription below.
			if (appSettings is null)
			{
				throw new ArgumentNullException(nameof(appSettings));
			}

			if (timer is null)
			{
				throw new ArgumentNullException(nameof(timer));
			}

			if (appStatus is null)
			{
				throw new ArgumentNullException(nameof(appStatus));
			}

			_nodeService = nodeService ?? throw new ArgumentNullException(nameof(nodeService));
			_db = database ?? throw new ArgumentNullException(nameof(database));
			_customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
			_fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
			_command = command ?? throw new ArgumentNullException(nameof(command));
			_eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
			_healthMetricService = healthMetricService ?? throw new ArgumentNullException(nameof(healthMetricService));
			_conflictResolver = conflictResolver ?? throw new ArgumentNullException(nameof(conflictResolver));

			_destinationMapper = new DownloadDestinationMapper(logger);
			_event = new AutoResetEvent(false);
			_scope = new CompositeDisposable();

			// ensure cancellation source is always initialized
			_enumeratingCancellationTokenSource = new CancellationTokenSource();

			// Reports queue metrics at most once per UTC hour. Example: last report at 10:05 UTC
			// and a tick at 10:35 the same day gives the same date and hour, so it returns early;
			// a tick at 11:05 reports. With no earlier report, MinValue never matches, so the
			// first tick reports.
			Timer.TickEvery(
				() => TimeSpan.FromSeconds(1800),
				(date) =>
				{
					DateTimeOffset lastReported = _db.LastRemainingFilesReported ?? DateTimeOffset.MinValue;
					DateTimeOffset s = lastReported.ToUniversalTime();
					DateTimeOffset e = date.ToUniversalTime();
					if (e.Date == s.Date && e.Hour == s.Hour)
						return;

					TransferRemainingStats transferRemainingStats = _db.GetTransferRemainingStats();
					// Either queue count and bytes are sent, or a single QueueEmpty value of 1.
					if (transferRemainingStats.TransferRemainingCount > 0)
					{
						App.AddHealthMetric(HealthMetrics.Downloads.QueueCount,
							transferRemainingStats.TransferRemainingCount,
							level: LogEventLevel.Information);
						App.AddHealthMetric(HealthMetrics.Downloads.QueueBytes,
							transferRemainingStats.TransferRemainingBytes,
							level: LogEventLevel.Information);
					}
					else
					{
						App.AddHealthMetric(HealthMetrics.Downloads.QueueEmpty,
							1,
							level: LogEventLevel.Information);
					}
					// The UTC tick time is stored so the next tick compares against it.
					_db.LastRemainingFilesReported = e;
				}
			);

			// The subscription is held in _scope, so Dispose ends it.
			appStatus.WorkersStateMachine
				.ObservableForPropertyValue(wsm => wsm.GlobalState)
				.Subscribe(state =>
				{
					_globalState = state;
				})
				.WithScope(_scope);
		}

		/// <summary>
		/// Passes nonMediaOnly as false, so every file under the nodes is queued.
		/// </summary>
		public async Task DownloadNodes(string[] nodeIds, string localPath)
		{
			if (nodeIds is null)
			{
				throw new ArgumentNullException(nameof(nodeIds));
			}

			if (localPath is null)
			{
				throw new ArgumentNullException(nameof(localPath));
			}

			await DownloadNodes(nodeIds, localPath, false).ConfigureAwait(false);
		}

		/// <summary>
		/// Passes nonMediaOnly as true, so AddFiles skips files that
		/// SupportedMimeMapping.IsOtherType rejects; folders are still recorded and walked.
		/// </summary>
		public async Task DownloadNonMediaNodes(string[] nodeIds, string localPath)
		{
			if (nodeIds is null)
			{
				throw new ArgumentNullException(nameof(nodeIds));
			}

			if (localPath is null)
			{
				throw new ArgumentNullException(nameof(localPath));
			}

			await DownloadNodes(nodeIds, localPath, true).ConfigureAwait(false);
		}

		[ExcludeFromCodeCoverage]
		public void RetryErrored()
		{
			_logger.Debug("retrying errored download records");
			// Returns how many records were re-queued plus a start date for a new batch; the
			// metric is recorded even when the count is zero.
			int recordCount = _db.RetryErroredRecords(out DateTimeOffset? startDate);
			App.AddBusinessMetric(BusinessMetrics.StatusClick, recordCount, $"RetryDownload", "Downloads");
			if (recordCount > 0)
			{
				// With no batch open, a new one starts with a fresh id and the date from the
				// database; otherwise the retried records join the current batch.
				if (!_db.BatchInProgress)
				{
					_logger.Information("Batch started");
					_db.BatchId = Guid.NewGuid().ToString("n");
					_db.LastBatchStartDate = startDate.Value;
					_db.LastBatchCanceled = false;
				}
				else
				{
					_logger.Information("Batch resumed");
				}
			}
		}

		// enumerating files and folders can run
		// indefinitely so we manage our own restart
		private CancellationTokenSource _enumeratingCancellationTokenSource;
		/// <summary>
		/// Number of DownloadNodes calls currently walking; the step from 0 to 1 and back to 0
		/// publishes the enumerating start and end events, and RunLoop only closes a batch while it
		/// is zero.
		/// </summary>
		private int _enumeratingCount;

		/// <summary>
		/// Swaps in a fresh source before cancelling the old one, so walks holding the old token
		/// stop while later DownloadNodes calls get a live token. Downloads already in RunLoop are
		/// not touched.
		/// </summary>
		public bool Cancel()
		{
			CancellationTokenSource old = Interlocked.Exchange(
				ref _enumeratingCancellationTokenSource, new CancellationTokenSource());

			old?.Cancel();

			return true;
		}

		public bool IsEnumerating => _enumeratingCount > 0;

		private async Task DownloadNodes(string[] nodeIds, string localPath, bool nonMediaOnly)
		{
			try
			{
				// Runs before the counter goes up, so the batch exists before any record is
				// written.
				TryCreateBatch();

				if (Interlocked.Increment(ref _enumeratingCount) == 1)
				{
					_eventService.Publish(new DownloadEnumeratingStartEvent());
				}

				// Every node lands in the download folder inside localPath, or inside the desktop
				// when localPath is blank.
				string pathWithSuffix = GetLocalPath(localPath);
				_logger.Debug("walking nodes {nodes} for folder download", String.Join(",", nodeIds));
				foreach (string nodeId in nodeIds)
				{
					// The token is read for each node, so a Cancel during the loop makes the next
					// iteration throw OperationCanceledException out to the caller.
					CancellationToken token = _enumeratingCancellationTokenSource.Token;
					token.ThrowIfCancellationRequested();
					// Nodes that cannot be found are skipped without error.
					if (_nodeService.TryGetNode(nodeId, out Amazon.CloudDrive.Services.CloudDrive.Model.Node node) &&
					    node != null)
					{
						// Each top-level node goes through AddNodes as a one-element list, so a
						// file and a folder are handled the same way; depth starts at 0.
						await AddNodes(new List<Amazon.CloudDrive.Services.CloudDrive.Model.Node> {node}, pathWithSuffix, 0, nonMediaOnly, token).ConfigureAwait(false);
					}
				}

				// Wakes RunLoop once the whole walk is recorded; a cancelled walk skips this, and
				// the loop finds any written records on its next poll.
				_event.Set();
			}
			finally
			{
				if (Interlocked.Decrement(ref _enumeratingCount) == 0)
				{
					_eventService.Publish(new DownloadEnumeratingEndEvent());
				}
			}
		}

		/// <summary>
		/// An existing batch keeps its id and start date, so downloads added before the queue
		/// drains share one batch.
		/// </summary>
		private void TryCreateBatch()
		{
			if (!_db.BatchInProgress)
			{
				_logger.Information("Batch started");
				_db.LastBatchStartDate = TimestampHelper.UtcNow();
				_db.BatchId = Guid.NewGuid().ToString("n");
				_db.LastBatchCanceled = false;
			}
		}

		/// <summary>
		/// An empty or whitespace path falls back to the desktop, and the localized download folder
		/// name is appended.
		/// </summary>
		public string GetLocalPath(string localPath)
		{
			if (localPath == null)
			{
				throw new ArgumentNullException(nameof(localPath));
			}

			if (string.IsNullOrWhiteSpace(localPath))
			{
				localPath = _fileSystem.DesktopPath;
			}

			return Path.Combine(
				localPath,
				Strings.clouddrive_desktop_download_foldername
			) ?? throw new InvalidOperationException();
		}

		private Task AddNodes(IEnumerable<Amazon.CloudDrive.Services.CloudDrive.Model.Node> nodes, string parentPath, int level,
			bool nonMediaOnly, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			// Groups nodes by Kind; a lookup yields an empty sequence for an absent key, and kinds
			// other than FILE, FOLDER and VISUAL_COLLECTION are ignored.
			var folderNodes = nodes.ToLookup(n => n.Kind);
			// Files at this level are recorded synchronously before the folder walks begin.
			AddFiles(folderNodes["FILE"], parentPath, nonMediaOnly, cancellationToken);
			// The returned task completes only once both folder walks have finished, so callers
			// awaiting AddNodes wait for every nested level to be recorded. ObserveFaults logs a
			// failed walk, so the other walks go on.
			return Task.WhenAll(
				AddFolders(folderNodes["FOLDER"], parentPath, level, nonMediaOnly, cancellationToken).ObserveFaults(),
				AddFolders(folderNodes["VISUAL_COLLECTION"], parentPath, level, nonMediaOnly, cancellationToken).ObserveFaults());
		}

		/// <summary>
		/// A folder's own record is written before its children are fetched, so each folder is in
		/// the database ahead of its contents.
		/// </summary>
		private async Task AddFolders(IEnumerable<Amazon.CloudDrive.Services.CloudDrive.Model.Node> nodes, string parentPath, int level,
			bool nonMediaOnly, CancellationToken cancellationToken)
		{
			foreach (var node in nodes)
			{
				string localPath = _destinationMapper.GetLocalPathForNode(parentPath, node);
				// Size falls back to 0 without content properties, and client-side dates take
				// precedence over the service's dates.
				var record = new DownloadRecord
				{
					NodeId = node.NodeId,
					NodeKind = node.Kind,
					Path = localPath,
					Size = node.ContentProperties?.Size ?? 0,
					Md5 = node.ContentProperties?.MD5,
					CreatedDate = node.ClientProperties?.DateCreated ?? node.CreatedDate,
					ModifiedDate = node.ClientProperties?.DateUpdated ?? node.ModifiedDate,
					ParentPath = parentPath,
					IsExpanded = true,
					IsVisible = true
				};
				// Checked after building the record but before writing it, so a cancelled walk
				// writes nothing further.
				cancellationToken.ThrowIfCancellationRequested();
				_db.AddDownloadRecord(record);

				// Paginated mode fetches one page at a time, resolving conflicts and recursing per
				// page, until there is no next token or a page comes back empty.
				if (_nodeService.EnableGetChildrenPaginated)
				{
					string currentToken = null;
					var count = 0;
					level = level + 1;
					do
					{
						(List<Amazon.CloudDrive.Services.CloudDrive.Model.Node> children, string nextToken) = await _nodeService
							.GetChildrenPaginated(node.NodeId, status: "AVAILABLE",
								source: Amazon.CloudDrive.Services.CloudDrive.NodeSource.NetworkIfNotInDatabase,
								startToken: currentToken).ConfigureAwait(false);
						// Name conflicts among this page's children are handled under the folder's
						// local path before the children are recorded.
						_conflictResolver.ResolveChildrenNameConflicts(children, localPath, cancellationToken);
						await AddNodes(children, localPath, level, nonMediaOnly, cancellationToken).ConfigureAwait(false);
						currentToken = nextToken;
						count = children.Count();
						if (string.IsNullOrEmpty(currentToken))
						{
							break;
						}
					} while (count > 0);
				}
				else
				{
					// Non-paginated mode fetches all available children in one call.
					List<Amazon.CloudDrive.Services.CloudDrive.Model.Node> children = await _nodeService.GetChildren(node.NodeId,
						status: "AVAILABLE", source: Amazon.CloudDrive.Services.CloudDrive.NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
					_conflictResolver.ResolveChildrenNameConflicts(children, localPath, cancellationToken);
					await AddNodes(children, localPath, ++level, nonMediaOnly, cancellationToken).ConfigureAwait(false);
				}
			}
		}

		private void AddFiles(IEnumerable<Amazon.CloudDrive.Services.CloudDrive.Model.Node> nodes, string parentPath,
			bool nonMediaOnly, CancellationToken cancellationToken)
		{
			foreach (var node in nodes)
			{
				// In non-media mode a file is queued only when IsOtherType accepts its name.
				if (nonMediaOnly && !SupportedMimeMapping.IsOtherType(node.Name))
				{
					continue;
				}
				string localPath = _destinationMapper.GetLocalPathForNode(parentPath, node);
				var record = new DownloadRecord
				{
					NodeId = node.NodeId,
					NodeKind = node.Kind,
					Path = localPath,
					Size = node.ContentProperties?.Size ?? 0,
					Md5 = node.ContentProperties?.MD5,
					CreatedDate = node.ClientProperties?.DateCreated ?? node.CreatedDate,
					ModifiedDate = node.ClientProperties?.DateUpdated ?? node.ModifiedDate,
					ParentPath = parentPath,
					IsExpanded = true,
					IsVisible = true
				};
				cancellationToken.ThrowIfCancellationRequested();
				_db.AddDownloadRecord(record);
			}
		}

		/// <summary>
		/// Read on every wait, so a changed setting applies from the next wait.
		/// </summary>
		public TimeSpan PollInterval => TimeSpan.FromSeconds(AppSettings.ManualDownloadPollIntervalInSeconds);

		/// <summary>
		/// Stops the loop, drains transfers, resets records, runs the optional action, then starts
		/// again; if the loop cannot be stopped, the action is not run and false is returned.
		/// </summary>
		public async Task<bool> Interrupt(Action intermediateAction = null)
		{
			// stop the run loop
			if (await StopRunLoop().ConfigureAwait(false) == false)
			{
				return false;
			}

			// wait for them to stop transferring
			while (_transferring)
			{
				await Task.Delay(TimeSpan.FromMilliseconds(200)).ConfigureAwait(false);
			}

			// any that have been left running get converted to
			// waiting so they can be picked up next start
			_db.ResetNonFinalizedToWaiting();

			intermediateAction?.Invoke();

			// start running again
			return await Start().ConfigureAwait(false);
		}

		public async Task<bool> Pause()
		{
			if (await StopRunLoop().ConfigureAwait(false) == false)
			{
				return false;
			}

			// wait for them to stop transferring
			while (_transferring)
			{
				await Task.Delay(TimeSpan.FromMilliseconds(200)).ConfigureAwait(false);
			}

			// any that have been left running get converted to
			// waiting so they can be picked up next start
			_db.ResetNonFinalizedToWaiting();

			return true;
		}

		public Task<bool> Resume()
		{
			// Start resets unfinished records and signals the event, so downloading resumes at
			// once.
			return Start() ?? throw new InvalidOperationException();
		}

		/// <summary>
		/// Cached queue-count getter from CacheHelper; setting it to null makes GetQueues build a
		/// new one.
		/// </summary>
		private Func<int> _queues;

		public override HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.ManualDownloader;
		public override HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.ManualDownloader;
		public override Action<Exception> UnhandledException { get; set; }

		/// <summary>
		/// On success the event is set, so the loop runs a pass immediately instead of waiting out
		/// PollInterval, and the cached queue count is dropped.
		/// </summary>
		public override async Task<bool> Start()
		{
			if (await base.Start().ConfigureAwait(false))
			{
				// ensure any previous transfering transfers get restarted
				_db.ResetNonFinalizedToWaiting();
				_event.Set();
				_queues = null;
				return true;
			}

			return false;
		}

		/// <summary>
		/// Walks are cancelled first so no new records arrive, then the base loop stops, transfers
		/// drain, records are reset, and finally the call waits for walks to unwind.
		/// </summary>
		public override async Task<bool> Stop()
		{
			// cancel any enumerating
			CancellationTokenSource old = Interlocked.Exchange(
				ref _enumeratingCancellationTokenSource, new CancellationTokenSource());
			old?.Cancel();

			// stop the node
			await base.Stop().ConfigureAwait(false);

			// wait for them to stop transferring
			while (_transferring)
			{
				await Task.Delay(TimeSpan.FromMilliseconds(200)).ConfigureAwait(false);
			}

			// any that have been left running get converted to
			// waiting so they can be picked up next start
			_db.ResetNonFinalizedToWaiting();

			// wait for them to finish enumerating
			while (_enumeratingCount > 0)
			{
				await Task.Delay(TimeSpan.FromMilliseconds(200)).ConfigureAwait(false);
			}

			return true;
		}

		/// <summary>
		/// The old value may come from the cache. Example: old 4 and new 6 returns true without a
		/// restart; old 4 and new 2 restarts the run loop.
		/// </summary>
		public async Task<bool> RefreshCustomerSettings()
		{
			int oldQueues = GetQueues();

			_queues = null; // reset queue value

			// only restart if queue count decreases
			if (oldQueues <= _customerSettings.DownloadQueues)
				return true;

			// restart with updated settings
			return await ResetRunLoop().ConfigureAwait(false);
		}

		/// <summary>
		/// Uses the customer setting alone, or, when IgnoreCustomerSettingsDownloadQueuesSetting is
		/// true, the smaller of the app and customer values (app 3, customer 5 gives 3). The value
		/// is cached for 5 seconds.
		/// </summary>
		public int GetQueues()
		{
			return (_queues ??= CacheHelper.CacheValue(() =>
				AppSettings.IgnoreCustomerSettingsDownloadQueuesSetting
					? Math.Min(AppSettings.DownloadQueues, _customerSettings.DownloadQueues)
					: _customerSettings.DownloadQueues, TimeSpan.FromSeconds(5))).Invoke();
		}

		protected override async Task RunLoop(CancellationToken token)
		{
			// Cancellation sets the event, so WaitOne returns at once and the loop can exit.
			using var registration = token.Register(() => _event.Set());

			while (true)
			{
				// wait for an event to wake us up, or timeout after a bit
				_event.WaitOne(PollInterval);

				if (token.IsCancellationRequested)
				{
					break;
				}

				// With nothing queued the loop goes back to waiting and publishes no events.
				int remainingCount = _db.GetRemainingFilesAndFoldersCount();
				if (remainingCount == 0)
				{
					continue;
				}

				bool errorOccured = false;
				bool canceled = false;
				try
				{
					// now run the reconciliation until we have nothing more to do
					_transferring = true;
					Interlocked.Exchange(ref _currentTransferCompletedCount, 0);
					_eventService.Publish(new DownloadStartEvent());

					// any that got reset to 'processing' get restarted
					_db.ResetNonFinalizedToWaiting();
					// Keeps the machine awake while the downloads run.
					using (new PreventSleep("Downloading from Amazon Drive"))
					{
						// DownloadNode
						await ParallelAsync.ForEach<DownloadRecord>(
								_db,
								new ParallelAsyncOptions { MaxDegreeOfParallelism = GetQueues, CancellationToken = token },
								DownloadNode,
								UnhandledException)
							.ConfigureAwait(false);
					}
				}
				catch (OperationCanceledException)
				{
					// The finally below still runs and publishes Canceled; the next iteration sees
					// the cancelled token and breaks.
					canceled = true;
					// this is a normal exit condition
					continue;
				}
				catch (Exception ex)
				{
					errorOccured = true;
					UnhandledException(ex);
				}
				finally
				{
					_transferring = false;
					// handle any that did not end in idle
					_db.ResetNonFinalizedToWaiting();
					// Swapped to zero, so each pass reports its completions once.
					long transfersCompleted = Interlocked.Exchange(ref _currentTransferCompletedCount, 0);
					if (transfersCompleted > 0)
					{
						string batchId = _db.BatchId ?? "unknown_batch_id";
						App.AddBusinessMetric(BusinessMetrics.DownloadComplete, transfersCompleted, eventTag: batchId);
					}
					int remainingCountAfter = _db.GetRemainingFilesAndFoldersCount();
					// The batch closes only when the queue is empty and no walk is still adding
					// records.
					if (remainingCountAfter == 0 && _enumeratingCount == 0)
					{
						_db.BatchId = null;
						_logger.Information("Batch finished");
						_conflictResolver.ClearCache();
					}

					_eventService.Publish(
						new DownloadStoppedEvent
							{RemainingCount = remainingCountAfter, ErrorOccured = errorOccured, Canceled = canceled});
					_logger.Information("Files Downloaded {transferCount}, Files Remaining {remainingCount}",
						transfersCompleted, remainingCountAfter);
				}
			}
		}

		private async Task<Tuple<TransferStatus, TransferError>> DownloadNodeGetStatus(
			DownloadRecord record,
			CancellationToken cancellationToken)
		{
			// The caller must already have marked the record Processing.
			Require.AreEqual(record.Status, TransferStatus.Processing, nameof(record));

			TransferStatus status = TransferStatus.Waiting;
			TransferError errorCode = TransferError.None;
			try
			{
				// The command's status is used as is; other exceptions are mapped below to a
				// status and an error code.
				TransferStatus result = await _command.Execute(record, cancellationToken).ConfigureAwait(false);
				status = result;
			}
			catch (OperationCanceledException)
			{
				throw; // do not catch or log this error
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "Error while trying to download file {path}", record.Path);
				errorCode = ex.ToTransferError();
				status = ex.ToTransferStatus();
			}

			// Any result without an error code counts toward completed transfers, whatever status
			// the command returned.
			if (errorCode == TransferError.None)
			{
				Interlocked.Increment(ref _currentTransferCompletedCount);
				_logger.Information("download {status} {path}", status, record.Path);
			}
			else
			{
				// The failure metric is tagged error|node|batch.
				string batchId = _db.BatchId;
				App.AddBusinessMetric(BusinessMetrics.DownloadFailure, eventTag: $"{errorCode}|{record.NodeId}|{batchId}");
				_logger.Error("download {status} ({error}) {path}", status, errorCode, record.Path);
			}

			return new Tuple<TransferStatus, TransferError>(status, errorCode);
		}

		private async Task DownloadNode(DownloadRecord record, CancellationToken cancellationToken)
		{
			// Thrown before the try, so it escapes to ParallelAsync.ForEach instead of the
			// handlers below, and the record stays Processing until ResetNonFinalizedToWaiting
			// sets it waiting.
			if (_globalState != AggregatedWorkerState.Running)
			{
				throw new OperationCanceledException();
			}
			Require.AreEqual(record.Status, TransferStatus.Processing, nameof(record));
			cancellationToken.ThrowIfCancellationRequested();
			try
			{
				string recordOriginalPath = record.Path;
				_logger.Information("download started {path}", record.Path);
				Tuple<TransferStatus, TransferError> result = await DownloadNodeGetStatus(record, cancellationToken).ConfigureAwait(false);
				// The command may change record.Path; the new path is saved before the status.
				if (recordOriginalPath != record.Path)
				{
					_db.UpdatePath(record, record.Path);
				}
				_db.UpdateStatus(record, result.Item1, DateTimeOffset.Now, result.Item2);
			}
			catch (OperationCanceledException ex)
			{
				TransferError errorCode = ex.ToTransferError();
				_logger.Warning("download cancelled {path}", record.Path);
				_db.ResetToWaiting(record, DateTimeOffset.Now, errorCode);
			}
			catch (Exception ex)
			{
				TransferStatus status = ex.ToTransferStatus();
				TransferError errorCode = ex.ToTransferError();
				_logger.Error(ex, "download {status} ({error}) {path}", status, errorCode, record.Path);
				_db.UpdateStatus(record, status, DateTimeOffset.Now, errorCode);
			}
		}

		#region IDisposable implementation

		public void Dispose()
		{
			Dispose(true);
		}

		/// <summary>
		/// Releases the event, the current cancellation source and the state subscription.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				_event?.Dispose();
				_enumeratingCancellationTokenSource?.Dispose();
				_scope?.Dispose();
			}
		}

		#endregion
	}
}
