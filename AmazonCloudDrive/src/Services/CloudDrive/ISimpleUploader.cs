/*
 * Declares one upload call taking a plain stream, its MD5 and a parent node id, with overwrite,
 * conflict and suppression options; nodeId may be null and cancellation is optional.
 */
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem.Model;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.CloudDrive;

public interface ISimpleUploader
{
    Task<AmazonHttpResponse<Node>> UploadFile(IFileSystemObject fso, Stream stream, string md5, string parentNodeId, bool doOverwrite, [CanBeNull] string nodeId, CloudDriveConflictResolution conflictResolution, SuppressFileUpload? suppress, CancellationToken cancellationToken = default);
}
