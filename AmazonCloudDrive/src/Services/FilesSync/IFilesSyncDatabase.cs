using System;
using System.Collections.Generic;
using System.Reactive;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.FilesSync.Events;
using Amazon.CloudDrive.Services.FilesSync.Model;
using JetBrains.Annotations;
using SQLite;

namespace Amazon.CloudDrive.Services.FilesSync
{
    /// <summary>
    /// Abstracts the relational database storage whose purpose is to
    /// act as a cloud-to-local and local-to-cloud reconciling database.
    /// There are two relations within this database:
    /// A node relation, similar to the one residing in the cloud drive database.
    /// A file relation, a relation formed to link node entries to local files and vice versa.
    /// </summary>
    public interface IFilesSyncDatabase :
        IBaseDatabase
    {
        /// <summary>
        /// Null when the remaining-files count has never been reported.
        /// </summary>
        DateTimeOffset? LastRemainingFilesReported { get; set; }

        /// <summary>
        /// Subscribe to this to get notified when the value of the table, excluded folders has changed
        /// </summary>
        IObservable<Unit> ExcludedFolderChanged { get; }

        /// <summary>
        /// Register to this event to get notified when a file has a change in its status
        /// </summary>
        IObservable<StatusChanged> StatusChanged { get; }

        /// <summary>
        /// Register to this event to get notified if a file's children is updated
        /// </summary>
        IObservable<string> ParentPathChanged { get; }

        /// <summary>
        /// The id of the root node that this database instance was set to manage
        /// </summary>
        string SyncRootNodeId { get; set; }

        /// <summary>
        /// Null when no sync root id is stored.
        /// </summary>
        Node SyncRoot { get; }

        /// <summary>
        /// Wipes the entirety of this database instance's data
        /// </summary>
        void DeleteAll();

        /// <summary>
        /// Lists FilesSyncRecords representing the excluded folders
        /// </summary>
        /// <returns>List of all excluded folder records</returns>
        IReadOnlyCollection<ExcludedFolderRecord> ListExcludedFolders();

        /// <summary>
        /// Whether this folder already exists in the excluded folders table or not
        /// </summary>
        /// <param name="folderPath">folder path to check whether it exists in db</param>
        /// <returns>true when folderPath is excluded in db</returns>
        bool IsFolderExcluded( string folderPath );

        /// <summary>
        /// Get the excluded folder record by its path
        /// </summary>
        /// <param name="folderPath">folder path that was excluded</param>
        /// <returns>The ExcludedFolderRecord stored in DB by using SaveRecord(), if folderPath was not excluded with SaveRecord(), it returns null</returns>
        ExcludedFolderRecord GetExcludedFolderByPath( string folderPath );

        /// <summary>
        /// Get the excluded folder record by its node id
        /// </summary>
        /// <param name="nodeId">folder's node id that was excluded</param>
        /// <returns>The ExcludedFolderRecord stored in DB by using SaveRecord(), if node id's record was not excluded with SaveRecord(), it returns null</returns>
        ExcludedFolderRecord GetExcludedFolderByNodeId(string nodeId);

        /// <summary>
        /// Tell whether the specified path is the subfolder of any excluded folders
        /// </summary>
        /// <param name="folderPath">The folder path to check whether has excluded children</param>
        /// <returns>true when folderPath is excluded in db</returns>
        bool PathHasExcludedChildren( string folderPath );

        /// <summary>
        /// Write to the ExcludedFolderRecord to to database
        /// </summary>
        /// <param name="excludedFolder">The ExcludedFolderRecord to write to database</param>
        /// <returns>true if the record is written to database</returns>
        bool SaveRecord( ExcludedFolderRecord excludedFolder );

        /// <summary>
        /// Batch saving list of ExcludeFolderRecords to the backend
        /// </summary>
        /// <param name="excludedFolderRecords">List of ExcludedFolderRecords to save to the backend DB</param>
        /// <returns>boolean whether or not the list records were saved successfully</returns>
        bool InsertExcludedFolderRecords( List<ExcludedFolderRecord> excludedFolderRecords );

        /// <summary>
        /// Get the ReportedStatus of a file by its full path
        /// </summary>
        /// <param name="path">Full path of the file</param>
        /// <returns>The reported status of the file</returns>
        SyncStatus GetReportedStatus( string path );

        /// <summary>
        /// Determine whether any records exist that have the specified status with node id in the list
        /// </summary>
        /// <param name="status">status to check</param>
        /// <param name="nodeIds">the collection of nodes to check against</param>
        /// <returns>
        /// true if there are any records in the db that have the specified status and 
        /// exist in the list of nodeIds
        /// </returns>
        bool AnyRecordsHaveStatusByNodeIds( SyncStatus status, params string[] nodeIds );

        /// <summary>
        /// Null when no root record exists.
        /// </summary>
        FilesSyncRecord GetSyncRootFileRecord();

        /// <summary>
        /// Gets a node's id from the db by the path
        /// </summary>
        /// <param name="path">Full path of the record</param>
        /// <returns>the nodeId of the file record</returns>
        string GetNodeIdByLocalPath(string path);

        /// <summary>
        /// Get a <see cref="FilesSyncRecord"/> by its full path
        /// </summary>
        /// <param name="path">Full path of the record</param>
        /// <returns>the file record</returns>
        FilesSyncRecord GetFileByLocalPath( string path );

        /// <summary>
        /// Get a <see cref="FilesSyncRecord"/> by the node id that it references
        /// </summary>
        /// <param name="nodeId">Id of the Node</param>
        /// <returns>the file record</returns>
        FilesSyncRecord GetFileByNodeId( string nodeId );

        /// <summary>
        /// Get a <see cref="FilesSyncRecord"/> by the uuid that it references
        /// </summary>
        /// <param name="uuid">Uuid of the file record</param>
        /// <returns>the file record</returns>
        FilesSyncRecord GetFileByUuid(string uuid);

        /// <summary>
        /// Whether this record exists in the database or is up to date in the database
        /// </summary>
        /// <param name="record">file record to compare against</param>
        /// <returns>whether the file record is the latest</returns>
        bool IsLatestFileRecord(FilesSyncRecord record);

        /// <summary>
        /// Count how many items are in the specified directory
        /// </summary>
        /// <param name="parentPath">the parent path to count the items of</param>
        int GetFilesCountByParentPath( string parentPath );

        /// <summary>
        /// Gets all synced file records by their parent path
        /// </summary>
        /// <param name="parentPath">Parent path of the children</param>
        /// <param name="excludePending"></param>
        /// <returns>list of all the file records within the parent path</returns>
        List<FilesSyncRecord> GetAllByParentPath( string parentPath, bool excludePending );

        /// <summary>
        /// Determines whether any directory record has any file in it or it's subdirectories that hasn't synced at all
        /// </summary>
        /// <param name="parentPath">The parent path of the directory to check</param>
        /// <returns>true if there exists a row in the table for a file whose cloud status is unsynced</returns>
        bool HasUnsyncedChildren( string parentPath );

        /// <summary>
        /// Determines whether any directory record has any file in it or it's subdirectories that have finished once, at all
        /// </summary>
        /// <param name="parentPath">The parent path of the directory to check</param>
        /// <returns>true if there exists a row in the table that has been synced at least once for all child entries</returns>
        bool HasSyncedChildren( string parentPath );

        /// <summary>
        /// True when a direct child of the folder is in the Ignored state.
        /// </summary>
        bool HasIgnoredChildren( string parentPath );

        /// <summary>
        /// Gets all possible reportable statuses
        /// </summary>
        /// <returns>list of aggregated reportable statuses</returns>
        IReadOnlyCollection<FolderStatusRecord> ComputeBubbledStatus();

        /// <summary>
        /// Update the folder status of all of the folders in this managed cloud drive folder
        /// </summary>
        void UpdateFolderStatuses();

        /// <summary>
        /// Update the root folder status of this managed cloud drive folder
        /// </summary>
        /// <returns>
        /// true if the update was successful.
        /// if this passes, you can assume that all files in the root of this cloud drive folder will have (if
        /// matched the correct criteria to be changed) their parent folder's report status updated
        /// </returns>
        bool UpdateRootFolderStatus();

        /// <summary>
        /// Recursively re-determine the computed folder status for each folder in the sync'd folder by
        /// taking the minimum child statuses. Should be called after getting new folder statuses
        /// from <see cref="ComputeBubbledStatus"/> and updating them in the db.
        /// </summary>
        /// <returns>true once the update has run</returns>
        bool BulkUpdateFolderReportedStatus();

        /// <summary>
        /// Delete many records in a database transaction
        /// </summary>
        /// <param name="excludedFolders">The ExcludedFolderRecord list to delete in database</param>
        /// <returns>whether the delete was successful</returns>
        bool DeleteRecord( IEnumerable<ExcludedFolderRecord> excludedFolders );

        /// <summary>
        /// Delete a record in the database by <see cref="FilesSyncRecord.Id"/>
        /// </summary>
        /// <param name="excludedFolder">The ExcludedFolderRecord to delete in database</param>
        /// <returns>true if the record is deleted</returns>
        bool DeleteRecord( ExcludedFolderRecord excludedFolder );

        /// <summary>
        /// Deletes a file record in the database
        /// </summary>
        /// <param name="record">the record to delete</param>
        /// <param name="deleteChildren">should its children be deleted too</param>
        /// <param name="forceDelete">
        /// should the delete ignore the check for whether this record
        /// is the latest record, so deleting an older record is inevitable
        /// </param>
        /// <returns>whether the delete was successful</returns>
        bool DeleteFile( FilesSyncRecord record, bool deleteChildren = true, bool forceDelete = false );

        /// <summary>
        /// Saves a <see cref="FilesSyncRecord"/> and related entities in the database, in a transaction
        /// </summary>
        /// <param name="record">The file object to save</param>
        /// <param name="lastSyncNode">
        /// The equivalent node prior to file record update.
        /// This will be saved synchronously with the update
        /// if properties are not equal.
        /// </param>
        /// <returns>boolean indicating whether save was successful</returns>
        bool SaveFile( FilesSyncRecord record, Node lastSyncNode = null );

        /// <summary>
        /// Reset all sync entries in this database from a Processing transfer state
        /// to Waiting to make it ready for the next execution. Should be called at
        /// the beginning of processing or when cancelled
        /// </summary>
        int ResetNonFinalizedToWaiting();

        /// <summary>
        /// Reset all sync entries in this database from Errored transfer state
        /// to Waiting to make it ready for the next execution. Should be called at
        /// the beginning of processing
        /// </summary>
        int ResetErroredToWaiting( TransferError? errorCode = null);

        /// <summary>
        /// Resets retries and the next retry time for one record. Returns true only when exactly
        /// one row was updated.
        /// </summary>
        bool ResetRetriesForPath(string path);
        bool ResetRetriesForNodeId(string nodeId);

        /// <summary>
        /// Clears the local id, its creation time and the retry timer.
        /// </summary>
        bool ResetLocalId(FilesSyncRecord record);

        /// <summary>
        /// Gives the record a new local id, stamped with the current time.
        /// </summary>
        bool GenerateLocalId(ref FilesSyncRecord record);
        /// <summary>
        /// Null when the column is neither local_path nor node_id.
        /// </summary>
        IReadOnlyCollection<FilesSyncRecord> GetConflictingRecords( FilesSyncRecord record, TableMapping.Column constraintViolatedColumn );

        /// <summary>
        /// Puts a non-root record back to Waiting without counting it as a retry.
        /// </summary>
        bool SetWaiting( FilesSyncRecord record, DateTimeOffset statusChanged );

        /// <summary>
        /// Sets Processing and marks the ancestor folders as Processing in the same transaction.
        /// </summary>
        bool SetProcessing( FilesSyncRecord record, DateTimeOffset statusChanged );

        /// <summary>
        /// Specifically update only the LocalPath and LocalParentPath for a processing file
        /// </summary>
        /// <param name="record">The FilesSyncRecord to update in DB</param>
        bool UpdateLocalPath( FilesSyncRecord record );

        /// <summary>
        /// Paths are compared by prefix, so the whole subtree is reset.
        /// </summary>
        bool SetFinalizedChildrenOfFolderPathToWaiting( string path );

        /// <summary>
        /// Changes all records in the sync database that have their local_path or local_parent_path
        /// starting with <paramref name="oldPath"/> to instead have <paramref name="newPath"/> as the prefix
        /// </summary>
        /// <param name="oldPath">the old path to replace with <paramref name="newPath"/></param>
        /// <param name="newPath">the new path to replace <paramref name="oldPath"/></param>
        /// <returns>
        /// true if update was successful, false if not
        /// (unlikely because this returns true despite may not able to find any records with oldPath prefix)
        /// </returns>
        bool UpdateSubFolderPathsForMovedParent( string oldPath, string newPath );

        /// <summary>
        /// Update <see cref="FilesSyncRecord.Status">Synced Status</see> of the <see cref="FilesSyncRecord"/> in this database.
        /// </summary>
        /// <param name="record">record being updated - must exist in the db</param>
        /// <param name="status">the status to update the record to</param>
        /// <param name="statusChanged">the time the status has changed - this is NOT the last time the status was updated</param>
        /// <param name="errorCode">error code to set, sets to null the error status</param>
        /// <param name="retryReason">retry reason to set for this update</param>
        /// <returns></returns>
        bool UpdateStatus( FilesSyncRecord record, SyncStatus status, DateTimeOffset statusChanged, TransferError errorCode, RetryReason retryReason );

        /// <summary>
        /// Marks the given nodes for re-upload. Returns the number of rows changed.
        /// </summary>
        int SetReupdateNodesToWaiting( List<string> reupdateNodeIds );
        
        /// <summary>
        /// Update <see cref="FilesSyncRecord.TransferType">Transfer Type</see> of the <see cref="FilesSyncRecord"/> in this database.
        /// </summary>
        /// <param name="record">record being updated - must exist in the db</param>
        /// <param name="transferType">the transfer type to update the record to</param>
        bool UpdateTransferType( FilesSyncRecord record, SyncTransferType transferType );

        /// <summary>
        /// Update <see cref="FilesSyncRecord.Size"/> and <see cref="FilesSyncRecord.ModifiedDate"/>
        /// of the <see cref="FilesSyncRecord"/> of this database.
        /// </summary>
        /// <param name="record">File record to be configured in this DB</param>
        /// <param name="fso">File System Object Information</param>
        bool UpdateFileSystemInfo( FilesSyncRecord record, LocalFileSystemObject fso );

        /// <summary>
        /// Gets all records given a filter. When all params are null, this method performs a select all.
        /// </summary>
        /// <param name="retriableBefore">the retriable before date to filter by - instead of failing with ISE</param>
        /// <param name="filter">a filter by status</param>
        /// <param name="targetType">a filter by target type, supports multiple values ored together</param>
        /// <param name="transferType">the transfer type</param>
        /// <param name="count">number of records to return (no limit if null, or skip count)</param>
        /// <param name="orderBy">ordering of the results</param>
        /// <param name="includeRoot">whether to include the root node file record</param>
        /// <param name="onlyChildrenOfSynced">only include records whose parent has been successfully synced before</param>
        /// <param name="includeRetriableErrors">include records with status errored whose error codes are retriable, i.e. not auth failure, client error</param>
        /// <returns></returns>
        IReadOnlyCollection<FilesSyncRecord> GetAll(
            DateTimeOffset? retriableBefore = null,
            SyncStatus? filter = null,
            TargetType? targetType = null,
            SyncTransferType? transferType = null,
            int? count = null,
            string orderBy = "local_path asc",
            bool includeRoot = false,
            bool onlyChildrenOfSynced = false,
            bool includeRetriableErrors = false);

        /// <summary>
        /// Returns the number of bytes and number of files
        /// that have not finished syncing yet
        /// </summary>
        /// <returns>An immutable class with properties containing
        /// number of bytes and number of items remaining</returns>
        TransferRemainingStats GetTransferRemainingStats();
        
        /// <summary>
        /// Returns the number of items and bytes per transfer state
        /// (in progress, queued, failed, completed, suspended)
        /// </summary>
        /// <returns>An immutable class with properties containing
        /// the number of items and bytes in each state</returns>
        TransferStatsValue GetGlobalStats();
        
        /// <summary>
        /// Get the number of items currently in errored state. (Count of errored items)
        /// </summary>
        /// <returns>Number of items in errored state.</returns>
        int GetErroredCount();
    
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

        int GetReuploadRemaining();

        DateTimeOffset? ExcludedFoldersLastModified { get; set; }


        /// <summary>
        /// Takes the cloud database so the files table can be filled from cloud nodes on first run.
        /// </summary>
        void ColdBootFilesTable(ICloudDriveDatabase cloudDb);
        List<Node> GetModifiedNodesAndPopulateNewDownloads(ICloudDriveDatabase cloudDb, bool checkForNewFolders);
        void ExcludeCloudFoldersInRoot(ICloudDriveDatabase cloudDb);
    }
}
