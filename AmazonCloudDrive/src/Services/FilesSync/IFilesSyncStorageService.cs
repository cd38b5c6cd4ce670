/*
 * Contract for the cloud-side writes that sync performs: creating folders, uploading new or
 * changed file content from a hashing stream, and renaming, moving or trashing nodes, each
 * returning the resulting node asynchronously.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;

namespace Amazon.CloudDrive.Services.FilesSync
{
    public interface IFilesSyncStorageService
    {
        Task<Node> CreateFolder(FilesSyncRecord file);

        /// <summary>
        /// By default a clash is handled with RenameExisting, and throwOnIgnored is false.
        /// </summary>
        Task<Node> UploadFile(FilesSyncRecord record, HashStream stream, CancellationToken cancellationToken,
            CloudDriveConflictResolution conflictResolution = CloudDriveConflictResolution.RenameExisting,
            bool throwOnIgnored = false);

        /// <summary>
        /// Needs the node being replaced and takes no conflict option, unlike UploadFile.
        /// </summary>
        Task<Node> UpdateFile(FilesSyncRecord record, HashStream stream, Node originalNode,
            CancellationToken cancellationToken, bool throwOnIgnored = false);

        Task<Node> RenameNode(Node node, string name, CloudDriveConflictResolution conflictResolution);
        Task<Node> MoveNode(string fromNodeId, string toNodeId, string nodeId, CloudDriveConflictResolution cloudDriveConflictResolution);
        Task<Node> TrashNode(Node node);
    }
}
