/*
 * Maps between cloud node ids, local paths and cloud path segments. GetOrCreateBackupDestination
 * resolves segments to a Node, optionally from a nullable starting node id, and takes a
 * throwOnFailure flag that defaults to false.
 */
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Schedules;

using CloudDrive.Model;
using System.Collections.Generic;
using System.Threading.Tasks;

public interface IBackupPathMapper
{
    Task<IEnumerable<string>> GetCloudPathSegmentsFromNodeId(string nodeId);
    IEnumerable<string> GetSuggestedCloudPathSegmentsForLocalPath(string localPath);
    Task<Node> GetOrCreateBackupDestination(IEnumerable<string> cloudPathSegments, [CanBeNull] string fromNodeId = null,
        bool throwOnFailure = false);
}
