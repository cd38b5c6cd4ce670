/*
 * Discovers local files for backup and turns them into upload and backup records, by walking the
 * file system, filtering what was walked, and comparing it with what is already stored. QuickScan
 * and ProcessFileEvent walk a schedule's folder in batches through RunDatabaseOperations, which
 * splits each batch into errors, new paths, changed paths and stored records that disagree with
 * their upload record; QuickScan also queues deletions on a background task and re-queues items
 * changed in the cloud. DeepScan starts from the stored records instead, removing those missing on
 * disk and checking size and MD5 against the cloud node in delayed batches. Manual and one-time
 * imports use the same walk with no schedule, so every valid item becomes a manual upload record.
 * The _enumerations set, guarded by _enumerationLock, lets the three schedule entry points detect
 * an overlapping scan of the same schedule, which they requeue through OnNeedsRequeue or reset.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Reactive.Threading.Tasks;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Diagnostics.Metrics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Helpers.SupportedContentTypes;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;
using Serilog;
using ILogger = Serilog.ILogger;
using Node = Amazon.CloudDrive.Services.CloudDrive.Model.Node;

namespace Amazon.CloudDrive.Services.Enumeration
{
	public class EnumerationService : IEnumerationService, IDisposable
	{
		/// <summary>
		/// Accepts a dot followed by one to five letters or digits, case ignored, and the negative
		/// lookahead rejects extensions made only of digits. For example ".jpeg" and ".mp4" match,
		/// while ".123" and ".backup" (six characters) do not. It is used only to decide whether an
		/// unknown extension is worth a metric.
		/// </summary>
		private static readonly Regex ValidExtensionRegex = new("^\\.(?![0-9]+$)[a-z0-9]{1,5}$", RegexOptions.IgnoreCase | RegexOptions.Compiled);
		/// <summary>
		/// Start delay attached to every deep scan request this class requeues, both when a scan
		/// overlaps another one and when it is cancelled.
		/// </summary>
		private static readonly TimeSpan DeepScanRequeueDelay = TimeSpan.FromMinutes(30);
		/// <summary>
		/// Interval given to the aggregator factory together with RecordUnknownExtensionMetric as
		/// the reporting callback.
		/// </summary>
		private static readonly TimeSpan MetricsAggregationTimer = TimeSpan.FromSeconds(30);
		private readonly ILogger _logger;
		private readonly IEventService _eventService;
		private readonly IAutoSaveDatabase _autoSaveDatabase;
		private readonly IManualUploadDatabase _manualUploadDatabase;
		private readonly IPhotoLibraryService _photoLibraryService;
		private readonly INetworkDetector _networkDetector;
		private readonly IFileSystemWalker _fileSystemWalker;
		private readonly ICloudDriveChangesService _changesService;
		private readonly IAutoSaveCloudChanges _autoSaveCloudChanges;
		private readonly ISystemFileIdentifier _systemFileIdentifier;
		private readonly IFileSystem _fileSystem;
		private readonly ISchedulesManager _schedulesManager;
		private readonly IAppStatus _appStatus;
		private readonly IAppSettings _appSettings;
		private readonly IBackupPathMapper _backupPathMapper;
		private readonly IBackupFileChangeDetector _backupFileChangeDetector;
		private readonly INodeService _nodeService;
		private readonly IAggregator<string> _metricsAggregator;
		private readonly ICustomerSettings _customerSettings;
		private readonly IHealthMetricService _healthMetricService;

		/// <summary>
		/// Every read and write of _enumerations happens while holding this lock, including the
		/// check-then-add steps in the three scan entry points.
		/// </summary>
		private readonly object _enumerationLock = new();
		/// <summary>
		/// Schedule ids with a scan in progress. QuickScan, DeepScan and ProcessFileEvent add to
		/// it, and CancelScheduleEnumeration and the scans' finally blocks remove from it.
		/// IsAnyScheduleEnumerating reports whether it is non-empty.
		/// </summary>
		private readonly ISet<string> _enumerations;
		/// <summary>
		/// Exposed as OnNeedsRequeue. DeepScan pushes delayed deep scan requests, and
		/// ProcessFileEvent pushes a quick scan request when it finds the schedule already being
		/// scanned.
		/// </summary>
		private readonly Subject<BackupScanRequest> _needsRequeueSubject;

		/// <summary>
		/// Source of the token handed to manual walks. CancelManualUploadEnumeration replaces it
		/// before cancelling the old one, so walks started later get a fresh, uncancelled token.
		/// </summary>
		private CancellationTokenSource _manualEnumeratingCancellationTokenSource;
		/// <summary>
		/// Number of EnumeratePaths calls in flight, changed only through Interlocked. The
		/// transition from 0 to 1 and the one from 1 to 0 drive the start and end events and
		/// ManualUploadsIdleEvent.
		/// </summary>
		private int _manualEnumeratingCount;
		/// <summary>
		/// Running total of persisted records from QuickScan and ProcessFileEvent. The timer
		/// callback set up in the constructor drains it and reports it as one metric.
		/// </summary>
		private long _backupRecordCreatedCount;

		/// <summary>
		/// Create an UploadRecord for a specific file
		/// </summary>
		/// <param name="rootDirPath">the base path which that file originates from</param>
		/// <param name="fileSystemObject">the file-system model</param>
		/// <param name="destinationNodeId">the node-id to write the result to, ie the destination to upload that file</param>
		/// <param name="record">And optional record in the schedules database, which might link to an enumeration of further files to upload</param>
		/// <param name="photoLibraryPath">Supplying the photo library path to which this file originates. Auto-detected if using filecrawler walk</param>
		/// <param name="nextRetry">The time to start a retry transfer</param>
		/// <param name="retryReason">The reason to start a transfer</param>
		private static UploadRecord GetUploadRecord(string rootDirPath, IFileSystemObject fileSystemObject, string destinationNodeId, IScheduleRecord record = null, string photoLibraryPath = null, DateTimeOffset? nextRetry = null, RetryReason retryReason = RetryReason.None, string precomputedMd5 = null)
		{
			// Photo library content takes precedence over deduplication. A file inside a photo
			// library, in a schedule whose DeduplicateOptions is PhotosAndVideos, still gets
			// PhotosImport. Deduped applies only to non-library files of such a schedule, and
			// everything else is Normal.
			var uploadType = UploadType.Normal;
			if (fileSystemObject is PhotoLibraryFileSystemObject phFso || photoLibraryPath != null)
			{
				uploadType = UploadType.PhotosImport;
			}
			else if (record != null && record.DeduplicateOptions == DeduplicateOptions.PhotosAndVideos)
			{
				uploadType = UploadType.Deduped;
			}

			// Any TargetType other than File, including Unknown, is stored as Folder. Without a
			// schedule the ScheduleId falls back to "ManualUpload". An explicit photoLibraryPath
			// wins over the one carried by the file-system object. A paused schedule creates the
			// record already suspended with SchedulePaused.
			var result = new UploadRecord
			{
				Path = fileSystemObject.Path,
				EditedPath = (fileSystemObject as PhotoLibraryFileSystemObject)?.EditedFilePath,
				UploadRootPath = rootDirPath,
				TargetType = fileSystemObject.TargetType == TargetType.File ? TargetType.File : TargetType.Folder,
				Size = fileSystemObject.Size,
				CreatedDate = fileSystemObject.CreatedDate,
				ModifiedDate = fileSystemObject.ModifiedDate,
				DestinationNodeId = destinationNodeId,
				ScheduleId = record?.ScheduleId ?? "ManualUpload",
				UploadType = uploadType,
				PhotoLibraryPath = photoLibraryPath ?? (fileSystemObject as PhotoLibraryFileSystemObject)?.PhotoLibraryPath,
				NextRetry = nextRetry,
				RetryReason = retryReason,
				PrecomputedMd5 = precomputedMd5,
				ContentType = SupportedMimeMapping.GetContentType(fileSystemObject),
				SuspendedReason = record?.IsPaused == true ? UploadSuspendedReason.SchedulePaused : UploadSuspendedReason.None,
				IsVisible = true,
				IsExpanded = true
			};
			return result;
		}

		/// <summary>
		/// Lazy filter: an entry passes only with no exception, a non-null object and a positive
		/// IsValid check. IsValid can record an unknown-extension metric, so that side effect runs
		/// each time the result is enumerated. RunDatabaseOperations enumerates the result once in
		/// each branch.
		/// </summary>
		private IEnumerable<WalkedFileSystemObject> ApplyFilters(IEnumerable<WalkedFileSystemObject> wFsos, ContentFilter filter)
		{
			return wFsos.Where(wFso => wFso is { Exception: null, FileSystemObject: not null } && IsValid(wFso, filter));
		}

		private bool IsValid(WalkedFileSystemObject wFso, ContentFilter filter)
		{
			// Only PhotoLibraryFileSystemObject supplies a library path; for every other object it
			// is null, so the schedule filter applies unchanged.
			return wFso.FileSystemObject is not null && IsValid(wFso.FileSystemObject.Path, wFso.FileSystemObject.TargetType, filter, (wFso.FileSystemObject as PhotoLibraryFileSystemObject)?.PhotoLibraryPath);
		}

		/// <summary>
		/// Decides whether a single path should produce a record. Files pass or fail by
		/// ContentFilter.Matches on the whole path. Folders pass unless PathEx.IsPathChildOf places
		/// them under the photo library path, whatever the filter. Unknown targets never pass, and
		/// enum values outside these three throw ArgumentOutOfRangeException.
		/// </summary>
		private bool IsValid(string fsoPath, TargetType targetType, ContentFilter filter, string photoLibraryPath)
		{
			bool IsFolderPartOfPhotoLibrary(string folderPath)
			{
				return !string.IsNullOrEmpty(photoLibraryPath) && PathEx.IsPathChildOf(folderPath, photoLibraryPath);
			}

			if (!string.IsNullOrEmpty(photoLibraryPath))
			{
				// path is already included in photo library path: its photos and videos go, whatever the filter
				filter |= ContentFilter.PhotosAndVideo;
			}

			// Example: with a schedule filter that matches only photos and a non-empty library
			// path, a video inside the library passes as a file because the filter was widened
			// just above. A sub-folder of that library is rejected as a folder.
			switch (targetType)
			{
				case TargetType.File:
					bool matchByExtension = filter.Matches(fsoPath);
					if (!matchByExtension)
					{
						// Only rejected files reach the metric path, and
						// TryRecordUnknownExtensionMetric filters them further before anything is
						// counted.
						TryRecordUnknownExtensionMetric(fsoPath);
					}

					return matchByExtension;
				case TargetType.Folder:
					return !IsFolderPartOfPhotoLibrary(fsoPath);
				case TargetType.Unknown:
					return false;
				default:
					throw new ArgumentOutOfRangeException(nameof(targetType), targetType, null);
			}
		}

		/// <summary>
		/// Callback handed to the aggregator. It sends one health metric whose value is the given
		/// count, pivoted by the extension under Pivots.Info.Name.
		/// </summary>
		internal void RecordUnknownExtensionMetric(string unknownExtension, long value)
		{
			_healthMetricService.AddHealthMetric(HealthMetrics.FileType.UnknownExtension, value,
					new Dictionary<Enum, object>() { { Pivots.Info.Name, unknownExtension } }
				);
		}

		/// <summary>
		/// Counts a rejected file's extension only when every early return below lets it through.
		/// Example: if the path's extension is ".XYZ" and it is not a supported one, the
		/// lower-cased ".xyz" passes the regex and, unless it is in the ignored set, adds 1 under
		/// that key. An extension such as ".2023" fails the regex because it is all digits.
		/// </summary>
		internal void TryRecordUnknownExtensionMetric(string fsoPath)
		{
			SupportedExtension existingExtension = SupportedMimeMapping.GetSupportedExtension(fsoPath);

			// file is supported, no need to record.
			if (existingExtension != null)
				return;

			string extension = PathEx.GetExtension(fsoPath)?.ToLower();
			// file has no extension, we cannot record metrics for this.
			if (string.IsNullOrEmpty(extension))
				return;

			// file has a bad extension format, we cannot record metrics for this.
			if (!ValidExtensionRegex.IsMatch(extension))
				return;

			// ignore unknown extensions for known file types that do not store useful metadata
			// these extensions are formatted as '.####' and are all matched by the previous condition
			if (FileExtensions.IgnoredSet.Contains(extension))
				return;

			// Adds one occurrence. Reporting happens later through the aggregator's callback, not
			// per file here.
			_metricsAggregator.Record(extension, 1);
		}

		// Runs all database operations related to making sure any walked FSOs are in the DB or not, or have changed
		private int RunDatabaseOperations(IReadOnlyCollection<WalkedFileSystemObject> walkedFsos, string rootPath, string destinationNodeId, ContentFilter contentFilter, CancellationToken cancellationToken, IScheduleRecord scheduleRecord = null, string photoLibraryPath = null, DateTimeOffset? nextUploadTime = null)
		{
			// Returns the number of rows the database calls reported saved for this batch. Without
			// a schedule record, every valid entry becomes a manual upload record. With one, valid
			// entries are matched by path against stored backup records, so only new, changed or
			// out-of-sync items are written. Errored entries are handled first in both cases.
			cancellationToken.ThrowIfCancellationRequested();

			{
				//Apply Filters
				var validFSOs = ApplyFilters(walkedFsos, contentFilter);

				//identify walked fsos that errored out
				var errorFSOs = walkedFsos.Where(wfso => wfso.Exception != null);
				// Errors are saved separately and never reach the valid set, because ApplyFilters
				// requires Exception to be null.
				IdentifyAndSaveErrors(errorFSOs, cancellationToken, scheduleRecord, destinationNodeId);

				// Manual branch: there is no comparison with stored backup records. Whatever
				// SaveUploadRecord reports becomes both the return value and the FileDiscovered
				// metric count.
				if (scheduleRecord == null)
				{
					//Creates upload record for manual upload
					var uploadRecords = validFSOs
						.Select(x => GetUploadRecord(rootPath, x.FileSystemObject,
							destinationNodeId, scheduleRecord, photoLibraryPath, null, RetryReason.None, null)).ToList();
					var newManualUploadRecords = _manualUploadDatabase.SaveUploadRecord(uploadRecords);
					if (newManualUploadRecords > 0)
					{
						_healthMetricService.AddHealthMetricWithPivot(HealthMetrics.UploadFunnel.FileDiscovered, Pivots.FileDiscoveredSource.ManualCreated, newManualUploadRecords);
					}

					return newManualUploadRecords;
				}

				// Keys use the default string comparer, which is ordinal and case-sensitive, so a
				// stored path matches only if it is identical to the walked one. Two walked
				// entries with the same path in one batch make ToDictionary throw, which ends in
				// the callers' catch handlers.
				var lookupDict = validFSOs.ToDictionary(fso => fso.FileSystemObject.Path);
				// Only records for this batch's paths and this schedule are loaded, which keeps
				// each lookup bounded by the batch size.
				var records = _autoSaveDatabase.GetAutoSaveRecordsByPath(lookupDict.Keys, scheduleRecord.ScheduleId);
				var dbRecordsDict = records.ToDictionary(r => r.Path);

				//Identify the FSOs that need to be created
				var uploadRecordsCreated = new List<UploadRecord>();
				var autoSaveRecordsCreated = new List<AutoSaveRecord>();
				// The order matters. IdentifyOutOfSyncRecords skips records already placed in
				// autoSaveRecordsCreated, so it must run after creates and modifications so that
				// it does not overwrite a record those steps just updated.
				IdentifyCreates(uploadRecordsCreated, autoSaveRecordsCreated, lookupDict, dbRecordsDict, scheduleRecord, cancellationToken, photoLibraryPath, nextUploadTime);

				//Identify the ones that were modified
				IdentifyModifications(uploadRecordsCreated, autoSaveRecordsCreated, lookupDict, dbRecordsDict, scheduleRecord, cancellationToken, photoLibraryPath, nextUploadTime);

				//Identify the rest of the Backup DB records that are out of sync with the Uploads DB
				IdentifyOutOfSyncRecords(autoSaveRecordsCreated, dbRecordsDict.Values, cancellationToken);

				//Save the changes identified
				if (uploadRecordsCreated.Any() || autoSaveRecordsCreated.Any())
				{
					// Upload and backup records are saved in one call, and its row count becomes
					// the result. When nothing was found, the method returns 0 without touching
					// the database.
					return _autoSaveDatabase.SaveAutoSaveRecords(uploadRecordsCreated, autoSaveRecordsCreated);
				}
			}

			return 0;
		}

		/// <summary>
		/// Handles paths that were walked but have no stored backup record. Each path needs a
		/// system file id, and when GetFileIdFromPath returns null the path gets no record this
		/// time. Records use the schedule's LocalPath and DestinationNodeId rather than the
		/// rootPath and destinationNodeId passed to RunDatabaseOperations. A non-null
		/// nextUploadTime marks them DeferredUploads.
		/// </summary>
		private void IdentifyCreates(List<UploadRecord> newUploadRecords, List<AutoSaveRecord> newAutoSaveRecords, IDictionary<string, WalkedFileSystemObject> fsosDict, IDictionary<string, AutoSaveRecord> dbRecordsDict, IScheduleRecord scheduleRecord, CancellationToken cancellationToken, string photoLibraryPath = null, DateTimeOffset? nextUploadTime = null)
		{
			cancellationToken.ThrowIfCancellationRequested();

			// Create and save upload record for the new entries
			var fsosKeysToCreate = fsosDict.Keys.Except(dbRecordsDict.Keys);
			foreach (var path in fsosKeysToCreate)
			{
				cancellationToken.ThrowIfCancellationRequested();

				SystemFileIdentifier uniqueFileId = null;
				if (fsosDict.TryGetValue(path, out var fso))
				{
					if (fso?.FileSystemObject != null)
					{
						uniqueFileId = _systemFileIdentifier.GetFileIdFromPath(fso.FileSystemObject.TargetType, fso.FileSystemObject.Path);
					}
				}

				if (uniqueFileId != null)
				{
					var uploadRecord = GetUploadRecord(scheduleRecord.LocalPath, fso.FileSystemObject,
						scheduleRecord.DestinationNodeId, scheduleRecord, photoLibraryPath, nextUploadTime, nextUploadTime != null ? RetryReason.DeferredUploads : RetryReason.None);
					newUploadRecords.Add(uploadRecord);
					newAutoSaveRecords.Add(new AutoSaveRecord(uploadRecord, scheduleRecord.LocalPath, uniqueFileId));
				}
			}

			// This method runs first on empty lists, so the list count here equals the number of
			// creates found.
			int newQuickScanRecords = newAutoSaveRecords.Count;
			if (newQuickScanRecords > 0)
			{
				_healthMetricService.AddHealthMetricWithPivot(HealthMetrics.UploadFunnel.FileDiscovered, Pivots.FileDiscoveredSource.AutoSaveCreated, newQuickScanRecords);
			}
		}

		/// <summary>
		/// Handles paths that are both walked and stored. DetectChanges yields a set of change
		/// flags, and HasChanged decides for a quick scan whether they are actionable. Actionable
		/// changes queue a new upload and rewrite the backup record. Non-actionable flags only
		/// refresh the stored metadata. No flags counts as an unchanged file.
		/// </summary>
		private void IdentifyModifications(List<UploadRecord> changedUploadRecords, List<AutoSaveRecord> changedAutoSaveRecords, IDictionary<string, WalkedFileSystemObject> fsosDict, IDictionary<string, AutoSaveRecord> dbRecordsDict, IScheduleRecord scheduleRecord, CancellationToken cancellationToken, string photoLibraryPath = null, DateTimeOffset? nextUploadTime = null)
		{
			cancellationToken.ThrowIfCancellationRequested();

			// Create and save upload record for the records that need to be "updated" (no backing model in DB)
			var fsosKeysToUpdate = fsosDict.Keys.Intersect(dbRecordsDict.Keys);
			IDictionary<string, long> quickScanChangesMap = null;
			IDictionary<string, long> quickScanIgnoredChangesMap = null;
			long noChangeCount = 0;
			long changedCount = 0;
			long ignoredCount = 0;
			int uploadExistingFile = 0;
			foreach (var path in fsosKeysToUpdate)
			{
				cancellationToken.ThrowIfCancellationRequested();

				dbRecordsDict.TryGetValue(path, out var autoSaveRecord);
				fsosDict.TryGetValue(path, out var fso);

				if (autoSaveRecord != null)
				{
					// True unless the object is a library item whose edited copy is named but
					// missing on disk. In that case the whole path is skipped this scan, with no
					// update and no counting.
					var hasEditedFile = true;
					if (fso?.FileSystemObject is PhotoLibraryFileSystemObject phFso)
					{
						hasEditedFile = phFso.EditedFilePath == null || _fileSystem.Exists(phFso.EditedFilePath);
					}

					if (fso?.FileSystemObject != null && hasEditedFile)
					{
						var uniqueFileId = _systemFileIdentifier.GetFileIdFromPath(fso.FileSystemObject.TargetType, fso.FileSystemObject.Path);
						var changeIndicator = _backupFileChangeDetector.DetectChanges(autoSaveRecord, fso.FileSystemObject, uniqueFileId);

						//Changes are actionable
						var hasChanged = _backupFileChangeDetector.HasChanged(changeIndicator, BackupScanType.QuickScan);
						// A path counts once in changedCount however many flags it has, while the
						// map below counts each flag separately.
						if (hasChanged)
						{
							changedCount++;
							_logger.Information($"Quick Scan found an actionable change: {changeIndicator} | Path: {fso.FileSystemObject.Path}");
							if (quickScanChangesMap == null)
								quickScanChangesMap = new Dictionary<string, long>();

							foreach (var change in changeIndicator.SetFlagsToList())
							{
								quickScanChangesMap.IncrementKey(change.ToString());
							}

							// Counts only records that had already reached a finalized state,
							// meaning content already handled is being queued again. This check
							// must come before Status is overwritten a few lines below.
							if (autoSaveRecord.Status.IsFinalizedState())
							{
								uploadExistingFile++;
							}

							var uploadRecord = GetUploadRecord(scheduleRecord.LocalPath, fso.FileSystemObject,
								scheduleRecord.DestinationNodeId, scheduleRecord, photoLibraryPath, nextUploadTime, nextUploadTime != null ? RetryReason.DeferredUploads : RetryReason.None);
							var newFileId = uniqueFileId?.ToString();
							// The comparison uses the old FileId, so it has to happen before
							// FileId is reassigned on the next line. For example, with a stored
							// FileId "A" and NodeId "n1", a new id "A" keeps "n1" and a new id "B"
							// clears it.
							autoSaveRecord.NodeId = newFileId != autoSaveRecord.FileId ? null : autoSaveRecord.NodeId; // Keep the node-id if it still matches the file-id
							autoSaveRecord.FileId = newFileId;
							autoSaveRecord.ModifiedDate = fso.FileSystemObject.ModifiedDate;
							autoSaveRecord.Size = fso.FileSystemObject.Size;
							// The backup record takes whatever initial Status and StatusChanged
							// the new UploadRecord carries, so the two stay aligned when they are
							// saved together.
							autoSaveRecord.Status = uploadRecord.Status;
							autoSaveRecord.StatusChanged = uploadRecord.StatusChanged;
							changedAutoSaveRecords.Add(autoSaveRecord);
							changedUploadRecords.Add(uploadRecord);
						}
						//changes not actionable (ctime, filesystem)
						else if (changeIndicator != 0)
						{
							// Only the backup record is queued here, with no UploadRecord, so
							// nothing is uploaded, and NodeId and Status keep their stored values.
							ignoredCount++;
							quickScanIgnoredChangesMap ??= new Dictionary<string, long>();
							foreach (var change in changeIndicator.SetFlagsToList())
							{
								quickScanIgnoredChangesMap.IncrementKey(change.ToString());
							}

							// if fso is a folder we still need to update the Backup PE databases
							autoSaveRecord.Size = fso.FileSystemObject.Size;
							autoSaveRecord.ModifiedDate = fso.FileSystemObject.ModifiedDate;
							autoSaveRecord.FileId = uniqueFileId?.ToString();
							changedAutoSaveRecords.Add(autoSaveRecord);
						}
						//no changes found
						else if (fso.FileSystemObject.TargetType == TargetType.File && changeIndicator == 0)
						{
							// Only files are counted. A folder with no change flags falls through
							// every branch and is not counted anywhere.
							noChangeCount++;
						}
					}
				}
			}

			// The metrics are sent once per batch, after the loop, and each is skipped when its
			// count is zero.
			if (uploadExistingFile > 0)
			{
				_healthMetricService.AddHealthMetricWithPivot(HealthMetrics.UploadFunnel.FileDiscovered, Pivots.FileDiscoveredSource.AutoSaveModified, uploadExistingFile);
			}

			if (noChangeCount > 0)
			{
				_healthMetricService.AddHealthMetric(HealthMetrics.BackupFileChangeDetector.QuickScanNoChanges, noChangeCount);
			}

			if (quickScanChangesMap?.Any() == true)
			{
				// Counts were keyed by flag name. Each name is parsed back into its
				// ChangeIndicator value to serve as a pivot key, with the per-flag count as the
				// value. Example: one file flagged F and another flagged F and G give changedCount
				// 2 and pivots F:2 and G:1.
				Dictionary<Enum, object> pivots = quickScanChangesMap.ToDictionary(kvp =>
				{
					Enum.TryParse(kvp.Key, out ChangeIndicator changeIndicator);
					return (Enum)changeIndicator;
				}, kvp => (object)kvp.Value);
				_healthMetricService.AddHealthMetric(HealthMetrics.BackupFileChangeDetector.QuickScanChangesDetected, changedCount, pivots);
			}

			if (quickScanIgnoredChangesMap?.Any() == true)
			{
				Dictionary<Enum, object> pivots = quickScanIgnoredChangesMap.ToDictionary(kvp =>
				{
					Enum.TryParse(kvp.Key, out ChangeIndicator changeIndicator);
					return (Enum)changeIndicator;
				}, kvp => (object)kvp.Value);
				_healthMetricService.AddHealthMetric(HealthMetrics.BackupFileChangeDetector.QuickScanChangesIgnored, ignoredCount, pivots);
			}
		}

		/// <summary>
		/// For each stored record in this batch, it fetches the upload record linked by backup id,
		/// one database lookup per record. A record with no linked upload record is left alone. If
		/// one exists, the record has not already been queued, and the two differ, SyncWith copies
		/// the upload state onto the backup record and queues it for saving.
		/// </summary>
		private void IdentifyOutOfSyncRecords(List<AutoSaveRecord> changedAutoSaveRecords, IEnumerable<AutoSaveRecord> autoSaveRecords, CancellationToken cancellationToken)
		{
			// Create and save upload record for the records that need to be "updated" (no backing model in DB)
			int outOfSyncCount = 0;
			cancellationToken.ThrowIfCancellationRequested();
			foreach (var autoSaveRecord in autoSaveRecords)
			{
				var lambdaValue = autoSaveRecord;
				var uploadRecord = _manualUploadDatabase.GetUploadRecordByBackupId(autoSaveRecord.Id);
				if (uploadRecord != null && !changedAutoSaveRecords.Contains(lambdaValue) && IsOutOfSync(uploadRecord, lambdaValue))
				{
					lambdaValue.SyncWith(uploadRecord);
					changedAutoSaveRecords.Add(lambdaValue);
					outOfSyncCount++;
				}
			}

			// Unlike the other counters, this metric is sent on every call, including when the
			// count is zero.
			App.AddHealthMetric(HealthMetrics.BackupFileChangeDetector.QuickScanOutOfSyncContent, outOfSyncCount);
		}

		/// <summary>
		/// Equality between an UploadRecord and an AutoSaveRecord is whatever UploadRecord.Equals
		/// defines for that argument.
		/// </summary>
		bool IsOutOfSync(UploadRecord uploadRecord, AutoSaveRecord autoSaveRecord)
		{
			return !uploadRecord.Equals(autoSaveRecord);
		}

		/// <summary>
		/// Stored paths missing from the walked set are candidates, compared as exact strings by
		/// Except. A candidate is kept only when it is photo library content that still exists on
		/// disk. Every other case, including library content that is gone, adds it to asrToDelete.
		/// </summary>
		private void IdentifyDeletes(List<AutoSaveRecord> asrToDelete, IEnumerable<string> walkedFsos, IDictionary<string, AutoSaveRecord> dbRecordsDict, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			//Remove deleted items
			var deletesInDbNotOnFileSystem = dbRecordsDict.Keys.Except(walkedFsos);
			foreach (var path in deletesInDbNotOnFileSystem)
			{
				cancellationToken.ThrowIfCancellationRequested();

				if (!_photoLibraryService.IsPhotoLibraryContent(path, out _) || !_fileSystem.Exists(path))
				{
					if (dbRecordsDict.TryGetValue(path, out var record))
					{
						asrToDelete.Add(record);
					}
				}
			}
		}

		/// <summary>
		/// Reports access and not-found counts, then converts the handled exception kinds into
		/// records. Not-found removes the stored records, but only for schedules. Access errors
		/// become errored upload records whose status and error come from the exception. Missing
		/// photo library permission marks the enumerated path as errored. Other exception types are
		/// only left out of the valid set. failedFsos is a lazy filter and is evaluated once per
		/// pass: twice for the counts and once in the loop.
		/// </summary>
		private void IdentifyAndSaveErrors(IEnumerable<WalkedFileSystemObject> failedFsos, CancellationToken cancellationToken, IScheduleRecord scheduleRecord = null, string destinationNodeId = null)
		{
			HashSet<UploadRecord> erroredUploadRecords = new HashSet<UploadRecord>();
			// Backup-record sets exist only for schedule scans and stay null for manual uploads.
			// That is why the adds below use ?. and the removal block checks for null.
			HashSet<AutoSaveRecord> erroredAutoSaveRecords = scheduleRecord == null ? null : new HashSet<AutoSaveRecord>();
			HashSet<AutoSaveRecord> recordsToRemove = scheduleRecord == null ? null : new HashSet<AutoSaveRecord>();

			int accessErrorsCount = failedFsos.Count(fso => fso.Exception is FileOrFolderAccessException);
			int notFoundErrorsCount = failedFsos.Count(fso => fso.Exception is FileOrFolderNotFoundAndTypeUnknownException);
			if (accessErrorsCount > 0)
			{
				_healthMetricService.AddHealthMetric(HealthMetrics.Schedules.EnumerationAccessError, accessErrorsCount);
			}

			if (notFoundErrorsCount > 0)
			{
				_healthMetricService.AddHealthMetric(HealthMetrics.Schedules.EnumerationNotFound, notFoundErrorsCount);
			}

			foreach (var fso in failedFsos)
			{
				cancellationToken.ThrowIfCancellationRequested();
				switch (fso.Exception)
				{
					// The guard means that for manual uploads a not-found error matches no case
					// and is dropped without a record.
					case FileOrFolderNotFoundAndTypeUnknownException notFoundException when scheduleRecord != null:
						var recordToHide = _autoSaveDatabase.GetAutoSaveRecordByLocalPath(notFoundException.Path, scheduleRecord.ScheduleId);
						if (recordToHide != null)
						{
							recordsToRemove.Add(recordToHide);
						}
						break;
					case FileOrFolderAccessException accessException:
						var uploadRecord = new UploadRecord()
						{
							Path = accessException.Path,
							DestinationNodeId = destinationNodeId,
							ScheduleId = scheduleRecord?.ScheduleId ?? "ManualUpload",
							Status = accessException.ToTransferStatus(),
							ErrorCode = accessException.ToTransferError(),
						};
						erroredUploadRecords.Add(uploadRecord);
						// The ?. skips the whole call, including evaluation of its arguments, so
						// scheduleRecord.LocalPath is read only when a schedule exists. The
						// identifier is built from an empty string and the path's hash string
						// instead of being read from disk.
						erroredAutoSaveRecords?.Add(new AutoSaveRecord(uploadRecord, scheduleRecord.LocalPath, new SystemFileIdentifier(string.Empty, accessException.Path.ToHashString())));
						break;
					case PhotoLibraryNeedsPermissionException photoLibrary:
						// The record is built for the path that was being enumerated when
						// permission was refused, not for an individual file under it.
						var photoFso = _fileSystem.GetPath(photoLibrary.CurrentEnumerationPath);
						var photoUploadRecord = GetUploadRecord(photoLibrary.CurrentEnumerationPath, photoFso, scheduleRecord?.DestinationNodeId ?? destinationNodeId, scheduleRecord);
						photoUploadRecord.Status = TransferStatus.Errored;
						photoUploadRecord.ErrorCode = TransferError.NeedsPhotoLibraryPermissions;
						erroredUploadRecords.Add(photoUploadRecord);
						erroredAutoSaveRecords?.Add(new AutoSaveRecord(photoUploadRecord, scheduleRecord.LocalPath, _systemFileIdentifier.GetFileIdFromPath(photoFso.TargetType, photoFso.Path)));
						break;
				}
			}

			if (recordsToRemove?.Any() == true)
			{
				// Upload records are removed by path before the backup records themselves.
				_manualUploadDatabase.DeleteUploadRecordsForPaths(recordsToRemove.Select(r => r.Path), scheduleRecord.ScheduleId ?? "ManualUpload");
				int rowsDeleted = _autoSaveDatabase.DeleteAutoSaveRecords(recordsToRemove);
				_logger.Information($"Cleaning up {rowsDeleted} backup records since they were not found on the file-system.");
			}

			int rowsAffectedByError = 0;
			// Every errored upload record is added together with a backup record whenever a
			// schedule exists. The else branch is therefore reached only for manual uploads, which
			// save upload records alone.
			if (erroredAutoSaveRecords?.Any() == true)
			{
				rowsAffectedByError = _autoSaveDatabase.SaveAutoSaveRecords(erroredUploadRecords, erroredAutoSaveRecords);
			}
			else if (erroredUploadRecords.Any())
			{
				rowsAffectedByError = _manualUploadDatabase.SaveUploadRecord(erroredUploadRecords.ToList());
			}

			if (rowsAffectedByError > 0)
			{
				_logger.Information($"Saved {rowsAffectedByError} errored records");
			}
		}

		/// <summary>
		/// Re-queues items that changed in the cloud. It returns 0 while the app is cold booting
		/// and waits for an in-flight changes fetch before reading. Each returned backup record
		/// loses its node identity and version, so the saved upload makes it match the cloud again.
		/// All returned backup records are saved, but an upload record is built only for those
		/// whose path can still be read.
		/// </summary>
		private async Task<int> IdentifyRecordsChangedInCloud(string rootDirPath, IScheduleRecord record, CancellationToken cancellationToken, DateTimeOffset? nextUploadTime = null)
		{
			_logger.Debug("Looking for changes made in cloud for schedule: " + record.LocalPath);
			if (_appStatus.IsColdBooting)
			{
				_logger.Debug("App is still coldbooting. Skip looking for changes made in cloud for schedule: " + record.LocalPath);
				return 0;
			}

			cancellationToken.ThrowIfCancellationRequested();

			if (_changesService.IsGettingChanges)
			{
				_logger.Debug("Waiting For GetChanges: " + record.LocalPath);
				// WaitAsync with the token only stops this wait on cancellation; the changes fetch
				// itself keeps running.
				await _changesService.GetLatestChanges().WaitAsync(cancellationToken).ConfigureAwait(false);
			}

			List<UploadRecord> uploadRecords = new List<UploadRecord>();
			var asrs = _autoSaveCloudChanges.GetCloudChanges(record.ScheduleId);
			foreach (var asr in asrs)
			{
				cancellationToken.ThrowIfCancellationRequested();

				// asr is used to call SaveUploadRecord, clear NodeId here so
				// it will be updated and create node in cloud
				asr.NodeId = null;
				asr.NodeParents = null;
				asr.Version = 0;
				asr.SetCloudName(asr.FriendlyName);

				// Cloud changes override local changes, we want to re-upload items to match cloud.
				try
				{
					var fso = _fileSystem.GetPath(asr.Path);
					if (fso == null)
					{
						Assume.ShouldNotHappen("Should not find cloud changes for deleted files");
						continue;
					}

					// A found library path makes GetUploadRecord choose PhotosImport for this
					// item.
					_photoLibraryService.TryGetPhotoLibrary(asr.Path, out var photoLibrary);

					uploadRecords.Add(GetUploadRecord(rootDirPath, fso, record.DestinationNodeId, record, photoLibrary?.Path, nextUploadTime, nextUploadTime != null ? RetryReason.DeferredUploads : RetryReason.None));
				}
				catch (Exception ex) when (ex is SecurityException or UnauthorizedAccessException or System.IO.IOException)
				{
					_logger.Debug(ex, "Failed to add '{0}'; skipping.", asr.Path);
				}
			}

			cancellationToken.ThrowIfCancellationRequested();

			// The assertion expects one saved row per backup record, including those skipped above
			// for I/O errors or a missing path.
			var rowsModified = _autoSaveDatabase.SaveAutoSaveRecords(uploadRecords, asrs);
			Assume.AreEqual(rowsModified, asrs.Count, $"Saved {rowsModified} out {asrs.Count} in the uploads database");
			_logger.Debug($"{rowsModified} files and folders in schedule: {record.LocalPath} were modified in cloud");
			return rowsModified;
		}

		/// <summary>
		/// Performs a deep scan of an already-backed-up directory.
		/// </summary>
		/// <param name="record">Schedule to be "deep-scanned"</param>
		public async Task DeepScan([NotNull] IScheduleRecord record)
		{
			if (record == null) { throw new ArgumentNullException(nameof(record)); }

			var deepScanTime = Stopwatch.StartNew();
			_logger.Information($"Running DeepScan on schedule: {record.LocalPath}");

			App.AddHealthMetricWithPivot(HealthMetrics.Schedules.BackupDeepScanStarted, Pivots.ScanSource.Enumeration, 1);
			// The early return inside the try still runs the finally block. This flag keeps that
			// overlapping call from removing the id owned by the scan already in progress.
			// DeepEnumerationTime is recorded in that case too.
			var ownsEnumeration = false;

			try
			{
				lock (_enumerationLock)
				{
					// Unlike QuickScan, a deep scan never interrupts a running scan; it asks to be
					// retried after DeepScanRequeueDelay.
					if (_enumerations.Contains(record.ScheduleId))
					{
						_logger.Information($"Overlapping scan running on the same schedule: {record.LocalPath}. Try deep-scan later...");
						_needsRequeueSubject?.OnNext(new BackupScanRequest(record, BackupScanType.DeepScan) { StartDelay = DeepScanRequeueDelay });
						return;
					}

					_enumerations.Add(record.ScheduleId);
					ownsEnumeration = true;
				}

				await DeepScan(record, record.Token).ConfigureAwait(false);
			}
			catch (OperationCanceledException ex)
			{
				// Cancellation leads to a delayed retry. Any other failure calls
				// RequestCancellation on the schedule and is not requeued.
				_logger.Warning(ex, $"Cancelled DeepScan on schedule: {record.LocalPath}. Queuing DeepScan for a later time...");
				_needsRequeueSubject?.OnNext(new BackupScanRequest(record, BackupScanType.DeepScan) { StartDelay = DeepScanRequeueDelay });
			}
			catch (Exception ex)
			{
				_logger.Error(ex, $"Failed to run DeepScan on schedule: {record.LocalPath}");
				record.RequestCancellation();
			}
			finally
			{
				deepScanTime.Stop();
				App.AddHealthMetric(HealthMetrics.Schedules.DeepEnumerationTime, deepScanTime.ElapsedMilliseconds);
				lock (_enumerationLock)
				{
					if (ownsEnumeration) { _enumerations.Remove(record.ScheduleId); }
				}
			}
		}

		/// <summary>
		/// Starts from the stored records rather than from a walk. Records whose path is missing on
		/// disk are collected for deletion, and the rest go through HandleModifications, which
		/// picks candidates for an MD5 check. Deletions are applied before the MD5 batches run, and
		/// the metrics are sent last.
		/// </summary>
		private async Task DeepScan(IScheduleRecord record, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			List<AutoSaveRecord> deletedFromFileSystemRecords = new List<AutoSaveRecord>();
			Dictionary<AutoSaveRecord, IFileSystemObject> potentiallyModifiedFilesMap = new Dictionary<AutoSaveRecord, IFileSystemObject>();
			Dictionary<string, long> changesMap = new Dictionary<string, long>();
			Dictionary<string, long> ignoredChangesMap = new Dictionary<string, long>();
			long noChangeCount = 0;
			long changedCount = 0;
			long ignoredCount = 0;

			var allBackedUpRecords = _autoSaveDatabase.GetRecordsForScheduleId(record.ScheduleId);
			foreach (var recordToDelete in allBackedUpRecords)
			{
				cancellationToken.ThrowIfCancellationRequested();

				// Trailing separators are removed before the lookup, because stored paths can
				// carry one.
				var path = PathEx.NormalizePathWithoutTrailingSlash(recordToDelete.Path);
				var onDiskPath = _fileSystem.GetPath(path);

				// A null result and an object reporting Exists as false are both treated as
				// missing.
				if (onDiskPath?.Exists != true)
				{
					HandleDeletes(recordToDelete, path, deletedFromFileSystemRecords);
				}
				else
				{
					HandleModifications(recordToDelete, onDiskPath, potentiallyModifiedFilesMap, changesMap, ignoredChangesMap, ref noChangeCount, ref changedCount, ref ignoredCount);
				}
			}

			if (deletedFromFileSystemRecords.Any())
			{
				// Upload records go first, by path, then backup records. A row count different
				// from the list size is only logged as a warning.
				_manualUploadDatabase.DeleteUploadRecordsForPaths(deletedFromFileSystemRecords.Select(r => r.Path), record.ScheduleId);
				int rowsDeleted = _autoSaveDatabase.DeleteAutoSaveRecords(deletedFromFileSystemRecords);
				if (rowsDeleted != deletedFromFileSystemRecords.Count)
				{
					_logger.Warning($"DeepScan detected {deletedFromFileSystemRecords.Count} records to be deleted but only removed {rowsDeleted}");
				}

				_logger.Information($"DeepScan identified and cleaned up {rowsDeleted} backup records in path: {record.LocalPath}");
			}

			// batch the file IO tasks to avoid too many tasks executing at once
			if (potentiallyModifiedFilesMap.Any())
			{
				// The mismatch count is the rows saved for MD5 changes. Size-only changes are
				// saved as well but are not included in this total.
				int md5MismatchCount = await DetectMd5Changes(record, potentiallyModifiedFilesMap, cancellationToken).ConfigureAwait(false);
				if (md5MismatchCount > 0)
				{
					_healthMetricService.AddHealthMetric(HealthMetrics.BackupFileChangeDetector.DeepScanMd5Mismatch, md5MismatchCount);
				}
			}

			if (noChangeCount > 0)
			{
				_healthMetricService.AddHealthMetric(HealthMetrics.BackupFileChangeDetector.DeepScanNoChanges, noChangeCount);
			}

			if (changesMap.Any())
			{
				Dictionary<Enum, object> pivots = changesMap.ToDictionary(kvp =>
				{
					Enum.TryParse(kvp.Key, out ChangeIndicator changeIndicator);
					return (Enum)changeIndicator;
				}, kvp => (object)kvp.Value);
				_healthMetricService.AddHealthMetric(HealthMetrics.BackupFileChangeDetector.DeepScanChangesDetected, changedCount, pivots);
			}

			if (ignoredChangesMap.Any())
			{
				Dictionary<Enum, object> pivots = ignoredChangesMap.ToDictionary(kvp =>
				{
					Enum.TryParse(kvp.Key, out ChangeIndicator changeIndicator);
					return (Enum)changeIndicator;
				}, kvp => (object)kvp.Value);
				_healthMetricService.AddHealthMetric(HealthMetrics.BackupFileChangeDetector.DeepScanChangesIgnored, ignoredCount, pivots);
			}
		}

		/// <summary>
		/// The in modifiers only make the references read-only; the dictionaries themselves are
		/// still filled here. The counters are shared with DeepScan through ref, and each record
		/// adds to at most one of them.
		/// </summary>
		private void HandleModifications(AutoSaveRecord autoSaveRecord, IFileSystemObject fso, in IDictionary<AutoSaveRecord, IFileSystemObject> potentiallyModifiedFilesMap, in IDictionary<string, long> changesMap, in IDictionary<string, long> ignoredChangesMap, ref long noChangeCount, ref long changedCount, ref long ignoredCount)
		{
			// if file is pending upload, missing, or non-visible skip the DeepScan (MD5 check)
			if (autoSaveRecord.Status < TransferStatus.Completed)
				return;

			// Without a NodeId there is no cloud node for DetectMd5Changes to fetch, so such
			// records are left out. The status check above relies on TransferStatus values
			// ordering below Completed for unfinished states.
			if (string.IsNullOrEmpty(autoSaveRecord.NodeId))
				return;

			// Unlike the quick scan, no system file id is passed, so the comparison uses only the
			// stored record and the current object.
			var changeIndicator = _backupFileChangeDetector.DetectChanges(autoSaveRecord, fso);
			var hasChanged = _backupFileChangeDetector.HasChanged(changeIndicator, BackupScanType.DeepScan);
			//Changes are actionable
			if (hasChanged)
			{
				changedCount++;
				_logger.Information($"Deep Scan found an actionable change: {changeIndicator} | Path: {fso.Path}");
				foreach (var change in changeIndicator.SetFlagsToList())
				{
					changesMap.IncrementKey(change.ToString());
				}
				// The map is keyed by the record object, and the indexer overwrites instead of
				// throwing if the same record arrives twice.
				potentiallyModifiedFilesMap[autoSaveRecord] = fso;
			}
			//changes not actionable (ctime, filesystem)
			else if (changeIndicator != 0)
			{
				ignoredCount++;
				foreach (var change in changeIndicator.SetFlagsToList())
				{
					ignoredChangesMap.IncrementKey(change.ToString());
				}
			}
			//no changes found
			else if (fso.TargetType == TargetType.File)
			{
				noChangeCount++;
			}
		}

		/// <summary>
		/// Same keep-or-delete rule as IdentifyDeletes: a path missing from the file system is kept
		/// only if it is photo library content that still exists.
		/// </summary>
		private void HandleDeletes(AutoSaveRecord autoSaveRecord, string asrPath, in ICollection<AutoSaveRecord> deletedFromFileSystemRecords)
		{
			//File is not on disk - delete it from the database, unless it is photo library content that still exists
			if (!_photoLibraryService.IsPhotoLibraryContent(asrPath, out _) || !_fileSystem.Exists(asrPath))
			{
				deletedFromFileSystemRecords.Add(autoSaveRecord);
			}
		}

		/// <summary>
		/// The query expression is an identity projection over the batches produced by
		/// BatchWithDelay from the configured size and delay. Concat subscribes to each batch's
		/// task only after the previous one completes, so batches never overlap. Sum then totals
		/// their returns; for example, batches returning 3, 0 and 1 give 4.
		/// </summary>
		private async Task<int> DetectMd5Changes(IScheduleRecord record, IReadOnlyDictionary<AutoSaveRecord, IFileSystemObject> potentiallyModifiedFilesMap, CancellationToken cancellationToken)
		{
			cancellationToken.ThrowIfCancellationRequested();

			var batches = from t in potentiallyModifiedFilesMap.Keys.BatchWithDelay(_appSettings.DeepScanMd5CheckBatchSize,
			TimeSpan.FromSeconds(_appSettings.DeepScanMd5CheckBatchDelayInSeconds), cancellationToken)
						  select t;

			var md5MismatchSum = await batches.Select(batch => Observable.FromAsync(() => DetectMd5Changes(record, batch, potentiallyModifiedFilesMap, cancellationToken)))
				.Concat()
				.Sum()
				.Do(sum => _logger.Debug($"DeepScan identified {sum} files with md5 mismatch"))
				.ToTask(cancellationToken).ConfigureAwait(false);

			return md5MismatchSum;
		}

		/// <summary>
		/// For each candidate it fetches the cloud node from the database or the network. A
		/// difference in size re-queues the file without hashing. A node without an MD5, or a
		/// failed local hash, skips the file. Equal hashes skip it. A different hash re-queues it
		/// with the local MD5 as PrecomputedMd5. Any exception in the try, including cancellation,
		/// is logged and returns 0 with nothing from this batch saved.
		/// </summary>
		private async Task<int> DetectMd5Changes(IScheduleRecord record, IEnumerable<AutoSaveRecord> batch, IReadOnlyDictionary<AutoSaveRecord, IFileSystemObject> potentiallyModifiedFilesMap, CancellationToken cancellationToken)
		{
			// *NEW* records to insert or update in uploads database
			var md5ChangedUploadRecords = new List<UploadRecord>();
			var md5ChangedAutoSaveRecords = new List<AutoSaveRecord>();
			var sizeChangedUploadRecords = new List<UploadRecord>();
			var sizeChangedAutoSaveRecords = new List<AutoSaveRecord>();

			_logger.Debug($"Running md5 comparison on next batch of potentially modified files at {DateTimeOffset.Now}");

			try
			{
				foreach (var asr in batch)
				{
					cancellationToken.ThrowIfCancellationRequested();

					// NOTE: asr path stored in databases is normalized
					// with EnsureTrailingSeparator
					var normalizedPath = PathEx.NormalizePathWithoutTrailingSlash(asr.Path);
					if (!potentiallyModifiedFilesMap.TryGetValue(asr, out var fso))
					{
						_logger.Warning("DeepScan Ignoring " + asr.Path + " | Failed to get corresponding FSO");
						continue;
					}

					Node node;
					try
					{
						node = await _nodeService.GetNode(asr.NodeId, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
					}
					catch (Exception ex) when (ex is NodeNotFoundException or AmazonHttpResponseException)
					{
						_logger.Error("DeepScan failed to get Node");
						continue;
					}

					// Compare size before computing the MD5 of potentially modified files
					if (node.ContentProperties?.Size is { } size && size != fso.Size)
					{
						var (autoSaveRecordSizeChanged, uploadRecordSizeChanged) = GetRecords(record, fso, null, asr);
						sizeChangedUploadRecords.Add(uploadRecordSizeChanged);
						sizeChangedAutoSaveRecords.Add(autoSaveRecordSizeChanged);
						continue;
					}

					// This scenario only happens when content hash is not being
					// returned by the content API
					if (string.IsNullOrEmpty(node.ContentProperties?.MD5))
					{
						_logger.Warning("DeepScan Ignoring " + asr.Path + " | No Md5 value in Content Properties");
						continue;
					}

					var md5 = GetHashOrNull(normalizedPath, cancellationToken);
					if (string.IsNullOrEmpty(md5))
					{
						_logger.Warning("DeepScan Ignoring " + asr.Path + " | Failed to compute MD5");
						continue;
					}

					// no changes for md5 and size
					if (md5 == node.ContentProperties.MD5)
					{
						_logger.Debug($"DeepScan Ignoring {asr.Path} | MD5: {md5} matches node MD5: {node.ContentProperties.MD5}");
						continue;
					}

					// NodeId exists, baseName changes omitted, md5 changes Flagged
					var (autoSaveRecord, uploadRecord) = GetRecords(record, fso, md5, asr);

					md5ChangedAutoSaveRecords.Add(autoSaveRecord);
					md5ChangedUploadRecords.Add(uploadRecord);

					fso = null; // to make sure we don't send the same payload twice for the same file
				}

				if (sizeChangedUploadRecords.Any() || sizeChangedAutoSaveRecords.Any())
				{
					// This save's row count is not returned, so size-only changes never add to the
					// mismatch total.
					_autoSaveDatabase.SaveAutoSaveRecords(sizeChangedUploadRecords, sizeChangedAutoSaveRecords);
				}

				if (md5ChangedUploadRecords.Any() || md5ChangedAutoSaveRecords.Any())
				{
					return _autoSaveDatabase.SaveAutoSaveRecords(md5ChangedUploadRecords, md5ChangedAutoSaveRecords);
				}
			}
			catch (Exception ex)
			{
				_logger.Error(ex, "DeepScan failed to detect MD5 changes");
			}

			return 0;
		}
		/// <summary>
		/// Mutates the passed backup record in place and returns that same object with a fresh
		/// upload record. NodeId and FileId are left untouched, unlike in the quick scan's
		/// modification path.
		/// </summary>
		private (AutoSaveRecord, UploadRecord) GetRecords(IScheduleRecord record, IFileSystemObject fso, string precomputedMd5, AutoSaveRecord asr)
		{
			var uploadRecord = GetUploadRecord(record.LocalPath, fso, record.DestinationNodeId, record, precomputedMd5: precomputedMd5);

			asr.ModifiedDate = fso.ModifiedDate;
			asr.Size = fso.Size;
			asr.Status = uploadRecord.Status;
			asr.StatusChanged = uploadRecord.StatusChanged;

			return (asr, uploadRecord);
		}

		/// <summary>
		/// Hashes the whole file through HashStream; both streams are disposed by the using
		/// declarations. Cancellation is rethrown. Any other failure returns null, which the caller
		/// logs as a failed MD5 and skips.
		/// </summary>
		private string GetHashOrNull(string path, CancellationToken cancellationToken)
		{
			try
			{
				using var fileStream = _fileSystem.OpenRead(path);
				using var hashStream = new HashStream(fileStream, leaveOpen: true, useMd5CryptoServiceProvider: false);

				if (!hashStream.CanRead)
				{
					_logger.Warning("DeepScan Ignoring " + path + " | Failed to read from stream");
					return null;
				}
				hashStream.ComputeHash(cancellationToken);
				return hashStream.Md5Hash?.ToHexString();
			}
			catch (OperationCanceledException)
			{
				throw;
			}
			catch (Exception)
			{
				return null;
			}
		}


		/// <summary>
		/// Performs a "quick scan" on a single directory to identify
		/// new/updated/removed files that need to be accounted for in the backup system
		/// </summary>
		/// <param name="record">Schedule to be quick-scanned</param>
		/// <param name="nextUploadTime">Optional, when to finish the upload</param>
		public async Task QuickScan([NotNull]IScheduleRecord record, [CanBeNull] DateTimeOffset? nextUploadTime = null)
		{
			if (record == null) { throw new ArgumentNullException(nameof(record)); }

			var quickScanTime = Stopwatch.StartNew();

			string startMessage = $"Running QuickScan on schedule: {record.LocalPath} for {record.ContentFilter} to upload{(nextUploadTime != null ? $" at {nextUploadTime}" : " immediately")}";
			_logger.Information(startMessage);
			App.AddHealthMetricWithPivot(HealthMetrics.Schedules.BackupScanStarted, Pivots.ScanSource.Enumeration, 1);

			WalkStats stats = null;

			try
			{
				// If the schedule is already being scanned, this scan calls ResetCancellation on
				// it and goes ahead anyway. Adding an id that is already in the set changes
				// nothing, and the start events are published inside the lock.
				lock (_enumerationLock)
				{
					if (_enumerations.Contains(record.ScheduleId))
					{
						_logger.Information($"Overlapping scan running on the same schedule: {record.LocalPath}. Cancelling all other scans...");
						record.ResetCancellation();
					}

					_enumerations.Add(record.ScheduleId);
					_eventService.Publish(new ScheduleEnumeratingStartEvent { ScheduleId = record.ScheduleId });
					_eventService.Publish(new RefreshScheduleLastEnumerationTimeEvent { ScheduleId = record.ScheduleId });
				}

				// The walk runs with identifyDeletions true, so a background deletion pass starts
				// once every batch has been consumed.
				stats = Walk(record.LocalPath, record.DestinationNodeId, record.ContentFilter.ForMediaOnly(), record.Token, true, record, null, nextUploadTime);

				// Cloud changes are handled after the local walk. Their rows are added to the
				// persisted total with a null discovered count, whereas BatchRunDatabaseOperations
				// passes the batch size.
				var modifiedCount = await IdentifyRecordsChangedInCloud(record.LocalPath, record, record.Token, nextUploadTime).ConfigureAwait(false);
				stats.Add(null, modifiedCount);

				if (stats.PersistedCount == 0)
				{
					App.AddHealthMetricWithPivot(HealthMetrics.Schedules.BackupScanEmpty, Pivots.ScanSource.Enumeration, 1);
				}
				else
				{
					Interlocked.Add(ref _backupRecordCreatedCount, stats.PersistedCount);
				}

				_logger.Information($"Enumeration completed for schedule: {record.LocalPath}. Backed up {stats.PersistedCount} out of {stats.DiscoveredCount} files and folders");
				App.AddHealthMetricWithPivot(HealthMetrics.Schedules.FilesScanned, Pivots.ScanSource.Enumeration, stats.PersistedCount);
			}
			catch (OperationCanceledException)
			{
				_logger.Warning($"Cancellation was requested path {record.LocalPath}");
			}
			catch (Exception ex)
			{
				App.AddHealthMetric(HealthMetrics.Schedules.EnumerationFailed, 1);
				_logger.Warning(ex, $"Not all children of schedule: {record.LocalPath} have been queued to be uploaded.");
				record.RequestCancellation();
			}
			finally
			{
				quickScanTime.Stop();
				App.AddHealthMetric(HealthMetrics.Schedules.EnumerationTime, quickScanTime.ElapsedMilliseconds);
				// Items discovered per second. Example: 5,000 items in 2,500 ms give 5000 / 2.5 =
				// 2,000. The 0 ms case is skipped because its divisor would be zero, and stats is
				// null if the walk never returned.
				if (quickScanTime.ElapsedMilliseconds > 0 && stats != null)
				{
					App.AddHealthMetric(HealthMetrics.Performance.FileSystemWalkingSpeed,
						(long)(stats.DiscoveredCount / (quickScanTime.ElapsedMilliseconds / 1000.0)));
				}

				lock (_enumerationLock)
				{
					// The removal is unconditional, so when two overlapping quick scans share an
					// id it is gone as soon as either of them finishes.
					_enumerations.Remove(record.ScheduleId);
				}

				_eventService.Publish(new ScheduleEnumeratingEndEvent { ScheduleId = record.ScheduleId });
			}
		}

		/// <summary>
		/// Processes a single file-system event for a schedule, queuing any new or changed files for upload.
		/// </summary>
		/// <param name="fileSystemPath">Path that changed</param>
		/// <param name="targetType">Whether the path is a file or a folder</param>
		/// <param name="scheduleRecord">Schedule the path belongs to</param>
		public async void ProcessFileEvent([NotNull] string fileSystemPath, TargetType targetType, [NotNull] IScheduleRecord scheduleRecord)
		{
			// Callers cannot await this async void method. Work after these checks reports
			// failures only through the logs and metrics below.
			if (fileSystemPath == null) { throw new ArgumentNullException(nameof(fileSystemPath)); }
			if (scheduleRecord == null) { throw new ArgumentNullException(nameof(scheduleRecord)); }

			_photoLibraryService.TryGetPhotoLibrary(fileSystemPath, out var photoLibrary);
			// The event path itself must pass the schedule's media filter or be a photo library
			// path; otherwise the event is dropped before any walking.
			if (!IsValid(fileSystemPath, targetType, scheduleRecord.ContentFilter.ForMediaOnly(), photoLibrary?.Path) && !_photoLibraryService.IsPhotoLibraryPath(fileSystemPath))
			{
				return;
			}

			var mutableRecord = (IMutableScheduleRecord)scheduleRecord;
			var enumerationTime = DateTimeOffset.Now;
			// A non-null result makes every record created for this event DeferredUploads, with
			// that time as NextRetry.
			var nextUploadTime = scheduleRecord.GetNextUploadTime(enumerationTime);
			int persistedCount = 0;
			var ownsEnumeration = false;
			var stopwatch = Stopwatch.StartNew();

			try
			{
				_healthMetricService.AddHealthMetricWithPivot(HealthMetrics.Schedules.BackupScanStarted, Pivots.ScanSource.FileEvent, 1);
				lock (_enumerationLock)
				{
					// On overlap it calls ResetCancellation on the schedule and asks for a quick
					// scan instead of walking. The return still runs the finally block, where
					// ownsEnumeration being false protects the running scan's id.
					if (_enumerations.Contains(scheduleRecord.ScheduleId))
					{
						_logger.Information($"Overlapping scan running on the same schedule: {scheduleRecord.LocalPath}. Ignoring this file-event and requesting a quick-scan on the schedule...");
						scheduleRecord.ResetCancellation();
						_needsRequeueSubject?.OnNext(new BackupScanRequest(scheduleRecord, BackupScanType.QuickScan));
						return;
					}

					_enumerations.Add(scheduleRecord.ScheduleId);
					ownsEnumeration = true;
					// The enumeration time is persisted inside the lock, before any walking, so it
					// is recorded even if the walk later fails.
					mutableRecord.LastEnumerationTime = enumerationTime;
					_schedulesManager.SaveScheduleRecord(mutableRecord, ScheduleError.None);
					_eventService.Publish(new ScheduleEnumeratingStartEvent { ScheduleId = scheduleRecord.ScheduleId });
					_eventService.Publish(new RefreshScheduleLastEnumerationTimeEvent { ScheduleId = scheduleRecord.ScheduleId });
				}

				// The walk itself is not cancellable. Cancellation is checked only inside the
				// database operations, which receive the schedule token.
				var walkedFsos = await _fileSystemWalker.Walk(fileSystemPath, null, CancellationToken.None).ConfigureAwait(false);
				// Batches are capped at FileSystemDatabaseMaxInsertSize, and no deletion pass runs
				// for file events.
				foreach (var walkedFsoBatch in walkedFsos.Batch(_appSettings.FileSystemDatabaseMaxInsertSize))
				{
					persistedCount += RunDatabaseOperations(walkedFsoBatch.ToList(), scheduleRecord.LocalPath, scheduleRecord.DestinationNodeId,
						scheduleRecord.ContentFilter.ForMediaOnly(), scheduleRecord.Token, scheduleRecord, photoLibrary?.Path, nextUploadTime);
				}

				if (persistedCount == 0)
				{
					_healthMetricService.AddHealthMetricWithPivot(HealthMetrics.Schedules.BackupScanEmpty, Pivots.ScanSource.FileEvent, 1);
				}
				else
				{
					Interlocked.Add(ref _backupRecordCreatedCount, persistedCount);
				}

				_healthMetricService.AddHealthMetricWithPivot(HealthMetrics.Schedules.FilesScanned, Pivots.ScanSource.FileEvent, persistedCount);
			}
			catch (OperationCanceledException ex)
			{
				_logger.Warning(ex, $"Cancellation was requested path {scheduleRecord.LocalPath} ");
			}
			catch (Exception ex)
			{
				_logger.Warning(ex, $"Unable to process File event for path:{fileSystemPath} | TargetType:{targetType}");
			}
			finally
			{
				stopwatch.Stop();
				// The rate uses persisted items rather than discovered items and is sent only when
				// something was persisted.
				if (stopwatch.ElapsedMilliseconds > 0 && persistedCount > 0)
				{
					_healthMetricService.AddHealthMetric(HealthMetrics.Performance.FileSystemWalkingSpeed,
						(long)(persistedCount / (stopwatch.ElapsedMilliseconds / 1000.0)));
				}

				lock (_enumerationLock)
				{
					if (ownsEnumeration) { _enumerations.Remove(scheduleRecord.ScheduleId); }
				}
			}
		}

		public bool IsAnyScheduleEnumerating
		{
			get
			{
				lock (_enumerationLock)
				{
					return _enumerations.Any();
				}
			}
		}

		/// <summary>
		/// Only a schedule that is currently scanning is affected. Its id is removed at once, so a
		/// new scan of that schedule can start before the cancelled one reaches its finally block.
		/// An idle schedule gets no cancellation request.
		/// </summary>
		public Task CancelScheduleEnumeration([NotNull] IScheduleRecord record)
		{
			if (record == null) { throw new ArgumentNullException(nameof(record)); }

			lock (_enumerationLock)
			{
				if (!_enumerations.Contains(record.ScheduleId))
				{
					return Task.CompletedTask;
				}

				record.RequestCancellation();
				_enumerations.Remove(record.ScheduleId);
			}

			return Task.CompletedTask;
		}

		public EnumerationService(IAutoSaveDatabase autoSaveDatabase, IManualUploadDatabase manualUploadDatabase, IPhotoLibraryService photoLibraryService, IEventService eventService, INetworkDetector networkDetector, IFileSystemWalker fileSystemWalker, ISchedulesManager schedulesManager, ICloudDriveChangesService changesService, IAutoSaveCloudChanges autoSaveCloudChanges, ISystemFileIdentifier systemFileIdentifier, IFileSystem fileSystem, IAppStatus appStatus, ILogger logger, IAppSettings appSettings, IBackupPathMapper backupPathMapper, IBackupFileChangeDetector backupFileChangeDetector, INodeService nodeService, ICustomerSettings customerSettings, IHealthMetricService healthMetricService, Func<TimeSpan, Action<string, long>, IAggregator<string>> aggregatorFactory, TickTockTimer timer)
		{
			if (autoSaveDatabase == null) { throw new ArgumentNullException(nameof(autoSaveDatabase)); }
			if (manualUploadDatabase == null) { throw new ArgumentNullException(nameof(manualUploadDatabase)); }
			if (photoLibraryService == null) { throw new ArgumentNullException(nameof(photoLibraryService)); }
			if (eventService == null) { throw new ArgumentNullException(nameof(eventService)); }
			if (networkDetector == null) { throw new ArgumentNullException(nameof(networkDetector)); }
			if (fileSystemWalker == null) { throw new ArgumentNullException(nameof(fileSystemWalker)); }
			if (schedulesManager == null) { throw new ArgumentNullException(nameof(schedulesManager)); }
			if (changesService == null) { throw new ArgumentNullException(nameof(changesService)); }
			if (autoSaveCloudChanges == null) { throw new ArgumentNullException(nameof(autoSaveCloudChanges)); }
			if (systemFileIdentifier == null) { throw new ArgumentNullException(nameof(systemFileIdentifier)); }
			if (fileSystem == null) { throw new ArgumentNullException(nameof(fileSystem)); }
			if (appStatus == null) { throw new ArgumentNullException(nameof(appStatus)); }
			if (logger == null) { throw new ArgumentNullException(nameof(logger)); }
			if (appSettings == null) { throw new ArgumentNullException(nameof(appSettings)); }
			if (backupPathMapper == null) { throw new ArgumentNullException(nameof(backupPathMapper)); }
			if (backupFileChangeDetector == null) { throw new ArgumentNullException(nameof(backupFileChangeDetector)); }
			if (nodeService == null) { throw new ArgumentNullException(nameof(nodeService)); }
			if (customerSettings == null) { throw new ArgumentNullException(nameof(customerSettings)); }
			if (healthMetricService == null) { throw new ArgumentNullException(nameof(healthMetricService)); }
			if (aggregatorFactory == null) { throw new ArgumentNullException(nameof(aggregatorFactory)); }
			if (timer == null) { throw new ArgumentNullException(nameof(timer)); }

			// Created signalled, meaning no manual enumeration is running.
			ManualUploadsIdleEvent = new ManualResetEvent(true);
			_logger = logger;
			_eventService = eventService;
			_autoSaveDatabase = autoSaveDatabase;
			_manualUploadDatabase = manualUploadDatabase;
			_photoLibraryService = photoLibraryService;
			_networkDetector = networkDetector;
			_fileSystemWalker = fileSystemWalker;
			_schedulesManager = schedulesManager;
			_changesService = changesService;
			_autoSaveCloudChanges = autoSaveCloudChanges;
			_systemFileIdentifier = systemFileIdentifier;
			_fileSystem = fileSystem;
			_appStatus = appStatus;
			_appSettings = appSettings;
			_backupPathMapper = backupPathMapper;
			_backupFileChangeDetector = backupFileChangeDetector;
			_nodeService = nodeService;
			_customerSettings = customerSettings;
			_healthMetricService = healthMetricService;
			_enumerations = new HashSet<string>();
			_manualEnumeratingCancellationTokenSource = new CancellationTokenSource();
			_needsRequeueSubject = new Subject<BackupScanRequest>();

			// The interval is supplied as a function that reads the setting, and each tick reports
			// the records created since the previous report.
			timer.TickEvery(() => TimeSpan.FromSeconds(appSettings.EnumerationMetricReportingIntervalInSeconds), date =>
			{
				// Reading and zeroing happen in one atomic step, so increments made concurrently
				// by scans are never lost. Example: a counter at 120 reports 120 and restarts at
				// 0, and zero is not reported.
				long createdCount = Interlocked.Exchange(ref _backupRecordCreatedCount, 0);
				if (createdCount != 0)
				{
					App.AddHealthMetric(HealthMetrics.Schedules.BackupRecordCreated, createdCount);
				}
			});
			// Built after _healthMetricService is assigned, because RecordUnknownExtensionMetric,
			// its callback, uses that service.
			_metricsAggregator = aggregatorFactory(MetricsAggregationTimer, RecordUnknownExtensionMetric);
		}

		[NotNull]
		public IObservable<BackupScanRequest> OnNeedsRequeue => _needsRequeueSubject;

		/// <summary>
		/// Walk a path to discover files and folders, optionally only to identify missing items/deletions.
		/// </summary>
		/// <param name="path">Path for walking</param>
		/// <param name="destinationNodeId">Destination to write new files/folders to</param>
		/// <param name="contentFilter">Media types to filter for (only files)</param>
		/// <param name="cancellationToken">Cancellation token</param>
		/// <param name="identifyDeletions">True to identify missing items/deletions, false otherwise</param>
		/// <param name="scheduleRecord">Optional schedule record associated with this path</param>
		/// <param name="photoLibraryPath">Optional photo library path, if not auto-detected</param>
		/// <param name="nextUploadTime">Optionaly when to finish the upload</param>
		/// <returns>Walk statistics</returns>
		private WalkStats Walk(string path, string destinationNodeId, ContentFilter contentFilter, CancellationToken cancellationToken, bool identifyDeletions = true, IScheduleRecord scheduleRecord = null, string photoLibraryPath = null, DateTimeOffset? nextUploadTime = null)
		{
			// Consumes WalkAsync's output through GetConsumingEnumerable, which blocks until the
			// walker finishes producing. Each batch is written before the next one is taken. Every
			// walked path is kept so that the deletion pass sees the complete walk. The stats
			// returned reflect only the batches, not the deletion pass.
			cancellationToken.ThrowIfCancellationRequested();

			var stats = new WalkStats();
			var allWalkedFsosPaths = new List<string>();

			var walkedFilesystemObjects = _fileSystemWalker.WalkAsync(path,
				capacity: _appSettings.FileSystemDatabaseMaxInsertSize, cancellationToken: cancellationToken);
			{
				foreach (var walkedFilesystemObjectBatch in walkedFilesystemObjects.GetConsumingEnumerable()
					.Batch(_appSettings.FileSystemDatabaseMaxInsertSize))
				{
					var batch = walkedFilesystemObjectBatch.ToList();
					BatchRunDatabaseOperations(stats, batch, path, destinationNodeId,
						contentFilter, cancellationToken, scheduleRecord, photoLibraryPath, nextUploadTime);

					allWalkedFsosPaths.AddRange(batch.Select(wfso => wfso.FsoPath));
				}

				// Must run after the loop, because deletions are judged against all walked paths.
				// The task is not awaited, so Walk returns while it may still run. With
				// identifyDeletions true a scheduleRecord is required, since IdentifyDeletions
				// reads its ScheduleId. If the token is cancelled, the logging continuation does
				// not run.
				if (identifyDeletions)
				{
					var identifyDeletionsTask = Task.Run(() =>
						{
							IdentifyDeletions(scheduleRecord, allWalkedFsosPaths, cancellationToken);
						},
						cancellationToken).ContinueWith(t =>
					{
						_logger.Information($"Identify deletions finished for the path: {path} | Exceptions: {t.Exception} | Status: {t.Status}");
					}, cancellationToken);
				}
			}

			// The collection is disposed here only once it is marked complete.
			if (walkedFilesystemObjects.IsCompleted)
			{
				walkedFilesystemObjects.Dispose();
			}

			return stats;
		}

		/// <summary>
		/// Waiting records count as abandoned files. Records in any other non-final state count as
		/// abandoned uploads, and finalized records are not counted. Example: removing 2 Waiting, 1
		/// other unfinished and 2 finalized records reports 2 and 1.
		/// </summary>
		private void RecordUploadFunnelDeletionMetrics(List<AutoSaveRecord> asrToRemove)
		{
			var abandonedWaitingFiles = asrToRemove.Count(r => r.Status == TransferStatus.Waiting);
			if (abandonedWaitingFiles > 0)
			{
				_healthMetricService.AddHealthMetricWithPivot(HealthMetrics.UploadFunnel.FileAbandoned, TransferError.FileNotFound, abandonedWaitingFiles);
			}

			var abandonedPendingFiles = asrToRemove.Count(r => !r.Status.IsFinalizedState() && r.Status != TransferStatus.Waiting);
			if (abandonedPendingFiles > 0)
			{
				_healthMetricService.AddHealthMetricWithPivot(HealthMetrics.UploadFunnel.UploadAbandoned, TransferError.FileNotFound, abandonedPendingFiles);
			}
		}

		/// <summary>
		/// Loads every stored record of the schedule and keys it by its path without a trailing
		/// separator, so keys compare with walked paths. Any exception, including two stored paths
		/// that normalize to the same key, is reduced to one error log with its message. Upload
		/// records are removed using the original stored paths.
		/// </summary>
		private void IdentifyDeletions(IScheduleRecord scheduleRecord, IEnumerable<string> allWalkedFsosPaths, CancellationToken cancellationToken)
		{
			try
			{
				var asrToRemove = new List<AutoSaveRecord>();
				var backedUpRecords = _autoSaveDatabase.GetRecordsForScheduleId(scheduleRecord.ScheduleId);
				var backedUpRecordsDict = backedUpRecords?.ToDictionary(asr => PathEx.NormalizePathWithoutTrailingSlash(asr.Path));
				IdentifyDeletes(asrToRemove, allWalkedFsosPaths, backedUpRecordsDict, cancellationToken);
				if (asrToRemove.Any())
				{
					_manualUploadDatabase.DeleteUploadRecordsForPaths(asrToRemove.Select(r => r.Path), scheduleRecord.ScheduleId);
					int rowsDeleted = _autoSaveDatabase.DeleteAutoSaveRecords(asrToRemove);
					RecordUploadFunnelDeletionMetrics(asrToRemove);
					_logger.Information($"Cleaned up {rowsDeleted} backup records");
				}
			}
			catch (Exception ex)
			{
				_logger.Error($"Exception in identify deletions for path {scheduleRecord.LocalPath}: {ex.Message}");
			}
		}

		/// <summary>
		/// Adds the batch size and the persisted count to stats. The prompt event is published for
		/// every batch containing a photo library .heic file while the customer setting is still
		/// false, and nothing here changes that setting.
		/// </summary>
		private void BatchRunDatabaseOperations(WalkStats stats, IReadOnlyCollection<WalkedFileSystemObject> batch, string path, string destinationNodeId,
			ContentFilter contentFilter, CancellationToken cancellationToken, IScheduleRecord scheduleRecord, string photoLibraryPath = null, DateTimeOffset? nextUploadTime = null)
		{
			// Run database operations
			int persisted = RunDatabaseOperations(batch, path,
				destinationNodeId, contentFilter, cancellationToken, scheduleRecord, photoLibraryPath, nextUploadTime);
			stats.Add(batch.Count, persisted);

			if (!_customerSettings.HasCustomerSeenApplePhotosDuplicatesPrompt)
			{
				if (batch.Any(wfso => wfso.FileSystemObject != null && wfso.FileSystemObject is PhotoLibraryFileSystemObject && wfso.FileSystemObject.Path.EndsWith(".heic", StringComparison.OrdinalIgnoreCase)))
				{
					_eventService.Publish(new ShowPromptForApplePhotosDuplicatesIntent());
				}
			}
		}

		public void Dispose()
		{
			_manualEnumeratingCancellationTokenSource?.Dispose();
			_needsRequeueSubject?.Dispose();
			ManualUploadsIdleEvent.Dispose();
		}

		// Manual Upload related methods

		public bool IsManualUploadsEnumerating => _manualEnumeratingCount != 0;

		/// <summary>
		/// Reset while any manual enumeration runs and set again when the last one ends, so a
		/// caller can wait on it for manual walks to finish.
		/// </summary>
		public ManualResetEvent ManualUploadsIdleEvent { get; }

		/// <summary>
		/// Walks that captured the old token see it cancelled, while any walk started after the
		/// swap receives the new source's token.
		/// </summary>
		public Task CancelManualUploadEnumeration()
		{
			var tokenToCancel = _manualEnumeratingCancellationTokenSource;
			_manualEnumeratingCancellationTokenSource = new CancellationTokenSource();
			tokenToCancel.Cancel();
			return Task.CompletedTask;
		}

		public async Task OneTimeMediaImport([NotNull]IEnumerable<string> paths)
		{
			if (paths == null) { throw new ArgumentNullException(nameof(paths)); }

			var currentDate = DateTimeOffset.Now;
			// Formatted from the local current date, this string becomes the last folder segment
			// of the import destination.
			var currentDateISO = currentDate.ToString("yyyy-MM-dd");

			var pathstoMakeBackup = new string[]
			{
				Strings.clouddrive_desktop_mediaimport_picturesfolder,
				Strings.clouddrive_desktop_mediaimport_desktopfolder,
				Strings.clouddrive_desktop_mediaimport_mediaimportfolder,
				currentDateISO
			};

			// If no destination is returned, nothing is enumerated and no event is published.
			var newFolder = await _backupPathMapper.GetOrCreateBackupDestination(pathstoMakeBackup, null, false).ConfigureAwait(false);
			if (newFolder != null)
			{
				// Enumeration runs synchronously, so the start event below is published only after
				// every path has been walked and saved.
				EnumerateOneTimeBackupUploadPaths(paths, newFolder.NodeId);
				// notify that a media import has started
				_eventService.Publish(new MediaImportStartEvent { UploadDestination = string.Join(PathEx.DirectorySeparatorString, pathstoMakeBackup) });
			}
		}

		public void EnumerateOneTimeBackupUploadPaths([NotNull]IEnumerable<string> paths, string destinationNodeId = null)
		{
			if (paths == null) { throw new ArgumentNullException(nameof(paths)); }

			// The metric carries the "NetworkUnavailable" label only when the detector reports no
			// network, and null otherwise.
			App.AddBusinessMetric(BusinessMetrics.ManualUploadStart, 1, _networkDetector.IsAvailable ? null : "NetworkUnavailable");

			_logger.Debug("Walking paths {paths} for upload", paths);

			// The current token is captured now, so a later CancelManualUploadEnumeration cancels
			// this walk.
			var token = _manualEnumeratingCancellationTokenSource.Token;
			EnumeratePaths(paths, destinationNodeId, token);
		}

		public bool EnumerateSearchForMediaFiles([NotNull]IEnumerable<string> paths)
		{
			if (paths == null) { throw new ArgumentNullException(nameof(paths)); }

			_logger.Debug($"Walking paths {paths} for drag and drop to search media files");

			var token = _manualEnumeratingCancellationTokenSource.Token;
			return EnumerateSearchForMediaFiles(paths, token);
		}

		/// <summary>
		/// Returns true as soon as any walked item's path matches the photo and video filter, and
		/// false when no path contains one. Each path gets its own cancellation source, which is
		/// cancelled afterwards to stop the walker and disposed at the end of the iteration.
		/// </summary>
		private bool EnumerateSearchForMediaFiles(IEnumerable<string> paths, CancellationToken token)
		{
			foreach (var path in paths)
			{
				using var cts = new CancellationTokenSource();
				var walkedFilesystemObjects = _fileSystemWalker.WalkAsync(path,
					capacity: _appSettings.FileSystemDatabaseMaxInsertSize, cancellationToken: cts.Token);
				// Any stops at the first media item. Without one it consumes the whole walk of
				// this path.
				bool hasMedia = walkedFilesystemObjects.GetConsumingEnumerable().Any(WalkedFileIsMedia);

				if (hasMedia)
				{
					// early out if we find media, we don't care about going through the rest of the file system
					cts.Cancel();
					return true;
				}

				// Continue to the next path, but cancel this one to avoid hanging
				cts.Cancel();
			}

			return false;
		}

		private bool WalkedFileIsMedia(WalkedFileSystemObject fso)
		{
			// An item without a path never counts as media.
			return fso.FsoPath != null && ContentFilter.PhotosAndVideo.Matches(fso.FsoPath);
		}

		/// <summary>
		/// Starts a new batch only when none is in progress, then walks each path with the
		/// media-only filter, without a schedule and without deletion detection.
		/// RunDatabaseOperations therefore takes the manual branch. A failure on one path is logged
		/// and stops the remaining paths, while the finally block still reports metrics and updates
		/// the counter.
		/// </summary>
		private void EnumeratePaths(IEnumerable<string> paths, string destinationNodeId, CancellationToken token)
		{
			_logger.Debug("walking paths {paths} for photos & videos to upload", paths);
			var stopwatch = Stopwatch.StartNew();
			var stats = new WalkStats();
			try
			{
				if (!_manualUploadDatabase.BatchInProgress)
				{
					_logger.Information("Batch started");
					_manualUploadDatabase.LastBatchStartDate = TimestampHelper.UtcNow();
					_manualUploadDatabase.BatchId = Guid.NewGuid().ToString("n");
					_manualUploadDatabase.LastBatchCanceled = false;
				}

				// Only the first concurrent call publishes the start event and resets the idle
				// event. Example: two overlapping calls move the count 0→1 (event) and 1→2; ending
				// moves it 2→1 and then 1→0, which publishes the end event and sets the idle
				// event.
				if (Interlocked.Increment(ref _manualEnumeratingCount) == 1)
				{
					_eventService.Publish(new UploadEnumeratingStartEvent());
					ManualUploadsIdleEvent.Reset();
				}

				foreach (var path in paths)
				{
					_photoLibraryService.TryGetPhotoLibrary(path, out var photoLibrary);
					// A photo library is detected per path, so paths inside a library produce
					// PhotosImport records.
					stats.Add(Walk(path, destinationNodeId, ContentFilter.Everything.ForMediaOnly(), token, false, null, photoLibrary?.Path));
				}

				_logger.Information("all children of paths {paths} for photos & videos have been queued to be uploaded.", paths);
			}
			catch (Exception ex)
			{
				_logger.Warning(ex, "not all children of paths {paths} for photos & videos have been queued to be uploaded.", paths);
			}
			finally
			{
				// EnumerationEmpty is also recorded when an exception stopped the walk before
				// anything was persisted.
				if (stats.PersistedCount > 0)
				{
					App.AddHealthMetric(HealthMetrics.OneTimeBackups.FilesEnumerated, stats.PersistedCount);
				}
				else
				{
					App.AddHealthMetric(HealthMetrics.OneTimeBackups.EnumerationEmpty, 1);
				}

				stopwatch.Stop();
				App.AddHealthMetric(HealthMetrics.OneTimeBackups.EnumerationTime, stopwatch.ElapsedMilliseconds);
				if (stopwatch.ElapsedMilliseconds > 0)
				{
					App.AddHealthMetric(HealthMetrics.Performance.FileSystemWalkingSpeed,
						(long)(stats.DiscoveredCount / (stopwatch.ElapsedMilliseconds / 1000.0)));
				}

				if (Interlocked.Decrement(ref _manualEnumeratingCount) == 0)
				{
					_eventService.Publish(new UploadEnumeratingEndEvent());
					ManualUploadsIdleEvent.Set();
				}
			}
		}
	}
}
