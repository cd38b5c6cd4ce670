using System;
using System.Collections.Generic;
using System.Reactive;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.CloudDrive.Model;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using SQLite;

namespace Amazon.CloudDrive.Services.FilesSync
{
    /// <summary>
    /// The local sync state store, holding sync records, folder statuses, excluded folders and
    /// cold-boot timings for both the local and cloud sides.
    /// </summary>
    public interface IFilesSyncDatabase
    {
        string SyncRootNodeId { get; set; }
        Node SyncRoot { get; }
        DateTimeOffset? LastRemainingFilesReported { get; set; }
        /// <summary>
        /// Null when no node with this id is stored.
        /// </summary>
        [CanBeNull] Node GetNodeByNodeId(string nodeId);
        int GetDescendantNodeIdCount(string nodeId);
        [CanBeNull] Node GetParentFolder(string childNodeId);
        /// <summary>
        /// status defaults to "AVAILABLE" and kind null, so by default only available children of
        /// every kind are returned.
        /// </summary>
        List<Node> GetChildNodes(string nodeId, string kind = null, string status = "AVAILABLE");
        bool SaveNode(Node node);
        /// <summary>
        /// oldNode may be null when there is no earlier copy to compare against.
        /// </summary>
        bool UpdateNode([CanBeNull] Node oldNode, Node newNode);
        /// <summary>
        /// deleteChildren defaults to true, so by default a call removes the whole subtree.
        /// </summary>
        bool DeleteNode(Node node, bool deleteChildren = true);

        /// <summary>
        /// Null until the matching cold boot has been timed.
        /// </summary>
        TimeSpan? FoldersColdBootTime { get; set; }
        TimeSpan? SyncColdBootTime { get; set; }

        SyncStatus GetReportedStatus(string path);
        bool AnyRecordsHaveStatusByNodeIds(SyncStatus status, params string[] nodeIds);


        /// <summary>
        /// The lookups below return null when no record matches.
        /// </summary>
        [CanBeNull] string GetNodeIdByLocalPath(string path);
        [CanBeNull] FilesSyncRecord GetSyncRootFileRecord();
        [CanBeNull] FilesSyncRecord GetFileByLocalPath(string path);
        [CanBeNull] FilesSyncRecord GetFileByNodeId(string nodeId);
        [CanBeNull] FilesSyncRecord GetFileByUuid(string uuid);
        bool IsLatestFileRecord(FilesSyncRecord record);
        List<FilesSyncRecord> GetAllByParentPath(string parentPath, bool excludePending);
        int GetFilesCountByParentPath(string parentPath);
        bool HasUnsyncedChildren(string parentPath);
        bool HasSyncedChildren(string parentPath);
        bool HasIgnoredChildren(string parentPath);
        /// <summary>
        /// Folder statuses are derived from their children; UpdateFolderStatuses and
        /// BulkUpdateFolderReportedStatus persist such derived values.
        /// </summary>
        IReadOnlyCollection<FolderStatusRecord> ComputeBubbledStatus();
        void UpdateFolderStatuses();
        bool UpdateRootFolderStatus();
        bool BulkUpdateFolderReportedStatus();

        bool SaveFile(FilesSyncRecord record, Node lastSyncNode = null);
        /// <summary>
        /// forceDelete defaults to false; deleteChildren defaults to true, as with DeleteNode.
        /// </summary>
        bool DeleteFile(FilesSyncRecord record, bool deleteChildren = true, bool forceDelete = false);
        bool ResetRetriesForPath(string path);
        bool ResetRetriesForNodeId(string nodeId);
        bool UpdateLocalPath(FilesSyncRecord record);
        /// <summary>
        /// Both reset methods return the number of records changed; a null errorCode resets every
        /// errored record.
        /// </summary>
        int ResetNonFinalizedToWaiting();
        int ResetErroredToWaiting(TransferError? errorCode = null);
        bool SetWaiting(FilesSyncRecord record, DateTimeOffset statusChanged);
        bool SetProcessing(FilesSyncRecord record, DateTimeOffset statusChanged);

        /// <summary>
        /// errorCode and retryReason default to None, so a status change without them clears any
        /// earlier error.
        /// </summary>
        bool UpdateStatus(FilesSyncRecord record, SyncStatus status, DateTimeOffset statusChanged,
            TransferError errorCode = TransferError.None, RetryReason retryReason = RetryReason.None);

        int SetReupdateNodesToWaiting(List<string> reupdateNodeIds);
        bool UpdateTransferType(FilesSyncRecord record, SyncTransferType transferType);
        bool SetFinalizedChildrenOfFolderPathToWaiting(string path);

        bool UpdateFileSystemInfo(FilesSyncRecord record, LocalFileSystemObject fso);
        bool UpdateSubFolderPathsForMovedParent(string oldPath, string newPath);

        /// <summary>
        /// Every filter is optional; with none set, all records except the root come back in
        /// local_path ascending order. count limits the result size.
        /// </summary>
        IReadOnlyCollection<FilesSyncRecord> GetAll(DateTimeOffset? retriableBefore = null, SyncStatus? filter = null,
            TargetType? targetType = null, SyncTransferType? transferType = null, int? count = null,
            string orderBy = "local_path asc", bool includeRoot = false, bool onlyChildrenOfSynced = false,
            bool includeRetriableErrors = false);
        TransferRemainingStats GetTransferRemainingStats();
        int GetReuploadRemaining();
        bool ResetLocalId(FilesSyncRecord record);
        /// <summary>
        /// record is passed by ref, so the caller's reference may be replaced by a new instance.
        /// </summary>
        bool GenerateLocalId(ref FilesSyncRecord record);
        /// <summary>
        /// Returns the records that clash with record on the column whose unique constraint was
        /// violated.
        /// </summary>
        IReadOnlyCollection<FilesSyncRecord> GetConflictingRecords(FilesSyncRecord record, TableMapping.Column constraintViolatedColumn);
        TransferStatsValue GetGlobalStats();

        #region Excluded folder methods

        DateTimeOffset? ExcludedFoldersLastModified { get; set; }
        IReadOnlyCollection<ExcludedFolderRecord> ListExcludedFolders();
        /// <summary>
        /// Excluded folders drive selective sync; ExcludedFolderChanged signals edits to this set.
        /// </summary>
        bool IsFolderExcluded(string folderPath);
        ExcludedFolderRecord GetExcludedFolderByPath(string folderPath);
        ExcludedFolderRecord GetExcludedFolderByNodeId(string nodeId);
        bool PathHasExcludedChildren(string folderPath);
        bool DeleteRecord(ExcludedFolderRecord excludedFolder);
        bool DeleteRecord(IEnumerable<ExcludedFolderRecord> excludedFolders);
        bool SaveRecord(ExcludedFolderRecord excludedFolder);

        #endregion

        /// <summary>
        /// Takes the cloud database so the files table can be filled from cloud nodes on first run.
        /// </summary>
        void ColdBootFilesTable(ICloudDriveDatabase cloudDb);
        List<Node> GetModifiedNodesAndPopulateNewDownloads(ICloudDriveDatabase cloudDb, bool checkForNewFolders);
        void ExcludeCloudFoldersInRoot(ICloudDriveDatabase cloudDb);

        /// <summary>
        /// Clears all sync state.
        /// </summary>
        void DeleteAll();

        IObservable<Unit> ExcludedFolderChanged { get; }
        IObservable<StatusChanged> StatusChanged { get; }
        IObservable<string> ParentPathChanged { get; }
    }
}
