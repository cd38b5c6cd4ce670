/*
 * Declares the upload and backup queue store that manual uploads and scheduled backups share; many
 * methods take a schedule id and default it to "ManualUpload". Single records move through
 * TransferStatus values via SetProcessing, UpdateStatus and ResetToWaiting, each stamped with a
 * status-change time and, on updates, a retry reason. Bulk methods suspend, resume, retry, reset,
 * cancel or clear records per schedule and return counts. Queries filter on status, error,
 * schedule, size, content type, drive and visibility, and separate calls track multipart uploads
 * and nodes queued for reupdate.
 */
using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Database.Metrics;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Database.ManualUpload;

public interface IManualUploadDatabase: ITransferDatabase
{
    /// <summary>
    /// Inserts any new records from the uploadRecords list
    ///
    /// BatchId will not be updated for existing records so the progress won't restart
    /// </summary>
    int SaveUploadRecord( IList<UploadRecord> records );

    int SaveUploadRecord( UploadRecord record );

    int DeleteUploadRecord( UploadRecord record );

    void DeleteUploadRecordsForPaths(IEnumerable<string> paths, string scheduleId);

    void DeleteAll();

    /// <summary>
    /// Pairs with ResetSkippedUploadRecordToWaiting, which takes the same record and status-change
    /// time.
    /// </summary>
    int SkipUploadRecord( UploadRecord record, DateTimeOffset statusChanged );

    int ResetSkippedUploadRecordToWaiting( UploadRecord record, DateTimeOffset statusChanged );
    
    bool SetProcessing
        ( UploadRecord      record,
          DateTimeOffset    statusChanged );

    /// <summary>
    /// node defaults to null, so a caller with no resulting Node can still update the status.
    /// </summary>
    bool UpdateStatus
        ( UploadRecord      record,
          TransferStatus    status,
          DateTimeOffset    statusChanged,
          TransferError     errorCode,
          RetryReason       retryReason,
          Node?             node = null );

    /// <summary>
    /// Takes an error code and a retry reason alongside the time, so the requeue can record why it
    /// happened.
    /// </summary>
    bool ResetToWaiting
        ( UploadRecord      record,
          DateTimeOffset    statusChanged,
          TransferError     errorCode,
          RetryReason       retryReason );

    int DeleteUploadRecordsForScheduleId( string scheduleId );

    void DeletePendingUploadsForSchedule( string scheduleId );

    void DeletePendingAndErroredUploadsForSchedule( string scheduleId );

    /// <summary>
    /// With no argument this uses the "ManualUpload" schedule id.
    /// </summary>
    int ClearCompleted( string scheduleId = "ManualUpload" );

    DateTimeOffset GetUploadTimeForDeferredUploads( string scheduleId );

    int ResetDeferredUploadsForSchedule( string scheduleId );

    int SetNextUploadTimeForSchedule( string scheduleId, DateTimeOffset? dateTimeOffset );

    /// <summary>
    /// Returns a nullable status-change date through the out parameter, whereas the single-record
    /// RetryErroredRecord takes that date as input.
    /// </summary>
    int RetryErroredRecords( out DateTimeOffset? statusChangeDate, string scheduleId = "ManualUpload" );
    
    int RetryErroredRecord( UploadRecord record, DateTimeOffset statusChangeDate );

    int RetryNonCompletedRecords( out DateTimeOffset? statusChangeDate, string scheduleId = "ManualUpload" );

    int RetryIgnoredDueToPotentialConflictsWithiOSUploads();

    int CancelPendingUpload();

    int SuspendUploadsForSchedule( string scheduleId );

    int ResumeUploadsForSchedule( string scheduleId );

    int SuspendAllUploads();

    /// <summary>
    /// scheduleId defaults to null! here, unlike the "ManualUpload" default of most bulk calls.
    /// </summary>
    int ResetNonFinalizedToWaiting(  string scheduleId = null!);

    void UpdateExternalDrivePath( string scheduleId, string oldSchedulePath, string newSchedulePath );
    
    int CleanupBackupAndUploadsTable();

    int CleanupBackupAndUploadsTableForSchedule(string scheduleId);

    List<UploadRecord> GetUploadsByPartialPath( string partialPath, string scheduleId = null );

    UploadRecord GetUploadRecordById( long id );

    UploadRecord GetUploadRecordByBackupId( long id );

    AutoSaveRecord GetBackupRecordById( long id );

    /// <summary>
    /// Every parameter has a default, so callers name only the filters they need, e.g.
    /// GetAll(transferStatus: TransferStatus.Waiting, count: 10). Note that scheduleId defaults to
    /// "ManualUpload" while filterScheduleId defaults to false.
    /// </summary>
    IReadOnlyCollection<UploadRecord> GetAll
    (
        DateTimeOffset cutOffDate = default,
        TransferStatus? transferStatus = null,
        TransferError? transferError = null,
        int? count = default,
        bool filterRetries = false,
        bool includeRetriableErrors = false,
        bool filterScheduleId = false,
        string? scheduleId = "ManualUpload",
        UploadSuspendedReason? suspendedReason = null,
        FileSizeFilter? fileSizeFilter = null,
        OrderByClause? orderByClause = null,
        bool excludeDeferredUploads = false,
        bool excludeSkipped = false,
        Services.TargetType? targetType = null,
        ContentType? contentType = null,
        int? offset = null,
        bool onlyVisible = false,
        string? drive = null
    );

    /// <summary>
    /// Takes a sequence of statuses rather than a single value, and scheduleId defaults to null
    /// instead of "ManualUpload".
    /// </summary>
    int CountAll( string? scheduleId = null, Services.TargetType? targetType = null, [CanBeNull] IEnumerable<TransferStatus> transferStatus = null!, TransferError? transferError = null, RetryReason? retryReason = null, string? drive = null );

    int CountFileNameConflicts(string scheduleId);

    /// <summary>
    /// Applies one ConflictResolution to a whole schedule; CountFileNameConflicts reports how many
    /// conflicts exist beforehand.
    /// </summary>
    int ResolveNameConflictsForSchedule(string scheduleId, ConflictResolution conflictResolution);

    IEnumerable<BackupTransferStatsValue> GetGlobalStatsWithMultipart();

    int GetRemainingFilesAndFoldersCount( bool filterScheduleId = false, string scheduleId = "ManualUpload", DateTimeOffset cuttOffDate = default );

    TransferRemainingStats GetTransferRemainingStats( bool filterScheduleId = false,
                                                      string scheduleId     = "ManualUpload",
                                                      DateTimeOffset cutOffDate = default,
                                                      UploadSuspendedReason? suspendedReason = null );

    /// <summary>
    /// ResetLocalId takes the record by value, while GenerateLocalId below takes it by ref and so
    /// may assign a new instance to the caller's variable.
    /// </summary>
    bool ResetLocalId( UploadRecord record );

    bool GenerateLocalId( ref UploadRecord record );
    
    /// <summary>
    /// Takes node ids rather than records; GetReupdateNodesRemaining reports how many remain.
    /// </summary>
    int SetReupdateNodesToWaiting(List<string> reupdateNodeIds);

    int GetReupdateNodesRemaining();

    bool HasCompletedVideoUploads();

    /// <summary>
    /// limit caps how many completing multipart uploads are returned.
    /// </summary>
    public IEnumerable<UploadRecord> GetCompletingMultipartUploads( int limit );

    public IEnumerable<UploadRecord> GetManualMultipartUploads();

    public IEnumerable<UploadRecord> GetScheduledMultipartUploads( string scheduleId );

    public void CollapseFolder( UploadRecord record );

    int SetAllRecordsToVisible();
}
