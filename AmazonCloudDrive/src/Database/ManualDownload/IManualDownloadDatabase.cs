/*
 * Declares the download queue store, which can be enumerated as DownloadRecord values and carries
 * the ITransferDatabase batch state. Single records move between TransferStatus values through
 * SetProcessing, UpdateStatus and ResetToWaiting, and each move is stamped with a status-change
 * time. Bulk calls clear processed rows, reset unfinished ones, cancel pending ones and retry
 * errored ones, and each returns a count. Folder-expansion and child-visibility calls support a
 * tree view, and the count and stats queries take a cutoff date.
 */
using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;

namespace Amazon.CloudDrive.Database.ManualDownload;

public interface IManualDownloadDatabase : IEnumerable<DownloadRecord>, ITransferDatabase
{
    int ClearProcessed();

    int ResetNonFinalizedToWaiting();

    bool SetProcessing( DownloadRecord record, DateTimeOffset statusChanged );

    bool UpdateStatus
        ( DownloadRecord     record,
          TransferStatus     status,
          DateTimeOffset     statusChanged,
          TransferError errorCode );

    int CancelPendingDownload();

    bool AddDownloadRecord( DownloadRecord record );

    bool ResetToWaiting( DownloadRecord record, DateTimeOffset statusChanged, TransferError errorCode );

    /// <summary>
    /// excludeFolders defaults to false, not null, so folders are filtered out only on request.
    /// </summary>
    IReadOnlyCollection<DownloadRecord> GetAll( TransferStatus? filter = null, int? count = null, int? offset = null, bool? excludeFolders = false );

    int CountAll( TransferStatus? filter = null, bool? excludeFolders = false );

    int UpdateFolderExpandedStatus( DownloadRecord record );

    int ResetDownloadView();

    int ChangeChildrenItemsVisibility( DownloadRecord record );

    int GetRemainingFilesAndFoldersCount( DateTimeOffset cuttOffDate = default );

    TransferRemainingStats GetTransferRemainingStats( DateTimeOffset cutOffDate = default );

    int RetryErroredRecords( out DateTimeOffset? batchDate );

    TransferStatsValue GetGlobalStats( DateTimeOffset? cutOffDate = null );

    void DeleteAll();

    bool UpdatePath( DownloadRecord record, string newPath);
}
