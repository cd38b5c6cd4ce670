/*
 * Declares one upload call that sends a hashed stream and its MD5 to a parent node, with resume,
 * overwrite, content-version, conflict-resolution and suppression options.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem.Model;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.CloudDrive;

public interface ILegacyUploader
{
    /// <summary>
    /// localId and nodeId are marked CanBeNull, so implementations must accept a missing local or
    /// remote id; retryTimerStart and suppress are nullable too.
    /// </summary>
    Task<AmazonHttpResponse<Node>> UploadFile(IFileSystemObject fso, HashStream stream, string md5,
        string parentNodeId, bool tryResume, [CanBeNull] string localId, [CanBeNull] string nodeId,
        DateTimeOffset? retryTimerStart, bool allowOverwrite, bool doOverwrite,
        bool enforceContentVersion,
        int previousContentVersion,
        CloudDriveConflictResolution conflictResolution,
        SuppressFileUpload? suppress,
        CancellationToken cancellationToken,
        bool throwOnIgnored);
}
