/*
 * Each method turns a sync record or node into one call on the storage or cloud drive service. The
 * awaited methods unwrap the response, throwing on failure. Folder creation and both uploads first
 * find the cloud parent through the sync database from the record's LocalParentPath, so a parent
 * folder must be synced before its children. The cloud database is written only by TrashNode, with
 * the node the service returns.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;

namespace Amazon.CloudDrive.Services.FilesSync
{
    /// <summary>
    /// The cloud side of the sync operations: creates, uploads, renames, moves and trashes nodes for
    /// sync records through the cloud drive services. A record's cloud parent is the node linked to
    /// its local parent folder.
    /// </summary>
    public class FilesSyncStorageService : IFilesSyncStorageService
    {
        private readonly ICloudDriveService _cloudDriveService;
        private readonly ICloudDriveStorageService _storageService;
        /// <summary>
        /// The sync database is only read here, to find parent node ids.
        /// </summary>
        private readonly IFilesSyncDatabase _filesSyncDatabase;
        private readonly ICloudDriveDatabase _cloudDriveDatabase;

        public FilesSyncStorageService(ICloudDriveService cloudDriveService, ICloudDriveStorageService storageService, IFilesSyncDatabase filesSyncDatabase, ICloudDriveDatabase cloudDriveDatabase)
        {
            _cloudDriveService = cloudDriveService ?? throw new ArgumentNullException(nameof(cloudDriveService));
            _storageService = storageService ?? throw new ArgumentNullException(nameof(storageService));
            _filesSyncDatabase = filesSyncDatabase ?? throw new ArgumentNullException(nameof(filesSyncDatabase));
            _cloudDriveDatabase = cloudDriveDatabase ?? throw new ArgumentNullException(nameof(cloudDriveDatabase));
        }

        public Task<Node> CreateFolder(FilesSyncRecord file)
        {
            if (file == null) throw new ArgumentNullException(nameof(file));

            // The method is not async, so a null record or an unsynced parent throws to the caller
            // at once rather than inside the returned task, and no request is made.
            return _storageService.CreateFolder(new DirectoryInfo(file.LocalPath).CreateFileSystemObject(), GetParentNodeId(file));
        }

        public Task<Node> UploadFile(FilesSyncRecord record, HashStream stream, CancellationToken cancellationToken,
            CloudDriveConflictResolution conflictResolution = CloudDriveConflictResolution.RenameExisting,
            bool throwOnIgnored = false)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));
            if (stream == null) throw new ArgumentNullException(nameof(stream));

            // The MD5 of the bytes sent, read from the stream first as the backup uploads do.
            stream.ComputeHash(cancellationToken);
            // The hash goes as hex text, and LocalId and RetryTimerStart come from the record, so
            // each attempt for one record passes the same values. Conflicts default to
            // RenameExisting.
            return _storageService.UploadFile(new FileInfo(record.LocalPath).CreateFileSystemObject(), stream,
                GetParentNodeId(record), stream.Md5Hash.ToHexString(), conflictResolution, cancellationToken: cancellationToken,
                allowResume: true, localId: record.LocalId, retryTimerStart: record.RetryTimerStart, throwOnIgnored: throwOnIgnored);
        }

        public Task<Node> UpdateFile(FilesSyncRecord record, HashStream stream, Node originalNode,
            CancellationToken cancellationToken, bool throwOnIgnored = false)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));
            if (stream == null) throw new ArgumentNullException(nameof(stream));
            if (originalNode == null) throw new ArgumentNullException(nameof(originalNode));

            // A new version of the same node: overwrite it in place.
            stream.ComputeHash(cancellationToken);
            // No conflict resolution is passed, so the storage service's default applies. The node
            // to overwrite is chosen by originalNode's id, while the parent is still looked up
            // from the record.
            return _storageService.UploadFile(new FileInfo(record.LocalPath).CreateFileSystemObject(), stream,
                GetParentNodeId(record), stream.Md5Hash.ToHexString(), cancellationToken: cancellationToken, allowOverwrite: true,
                localId: record.LocalId, retryTimerStart: record.RetryTimerStart, throwOnIgnored: throwOnIgnored,
                nodeId: originalNode.NodeId);
        }

        public async Task<Node> RenameNode(Node node, string name, CloudDriveConflictResolution conflictResolution)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));

            // Only the name is sent in the patch; the parent is not part of the change.
            var response = await _cloudDriveService.PatchNode(node.NodeId, new RenameNodeChanges { name = name }).ConfigureAwait(false);
            return response.ReturnOrThrowExceptionOnFailure().Data;
        }

        public async Task<Node> MoveNode(string fromNodeId, string toNodeId, string nodeId, CloudDriveConflictResolution cloudDriveConflictResolution)
        {
            // The ids go to the service as given, with no null checks here.
            var response = await _cloudDriveService.MoveNode(fromNodeId, toNodeId, nodeId, cloudDriveConflictResolution).ConfigureAwait(false);
            return response.ReturnOrThrowExceptionOnFailure().Data;
        }

        public async Task<Node> TrashNode(Node node)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));

            var response = await _cloudDriveService.TrashNode(node.NodeId).ConfigureAwait(false);
            // Kept in the cloud database at once (the changes feed may come much later): a node still
            // AVAILABLE there, with its record gone, would be taken for a new download.
            var trashed = response.ReturnOrThrowExceptionOnFailure().Data;
            // The saved node is the one the service returned, not the argument, so the database
            // gets the state after trashing.
            _cloudDriveDatabase.SaveNode(trashed);
            return trashed;
        }

        private string GetParentNodeId(FilesSyncRecord record)
        {
            // The parent path comes from SetPath on the record. For example, "/Sync/docs/a.txt"
            // gives "/Sync/docs", and the node id stored for that path is the parent. When the
            // lookup gives null, this throws instead of sending a null parent.
            return _filesSyncDatabase.GetNodeIdByLocalPath(record.LocalParentPath)
                   ?? throw new InvalidOperationException($"the parent folder of {record.LocalPath} is not synced");
        }
    }
}
