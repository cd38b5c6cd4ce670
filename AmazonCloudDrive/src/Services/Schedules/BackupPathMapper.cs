/*
 * Maps between backup locations and cloud folder paths, expressed as lists of folder names. One
 * method reads a node's path back from the node service. Another proposes a path for a local
 * folder, starting with Backup and the machine name. A third walks a path from the root or from a
 * given node, creating each missing folder. Lookup failures are logged and turned into null,
 * unless the caller asks for the exception.
 */
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using JetBrains.Annotations;
using Serilog;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System;

namespace Amazon.CloudDrive.Services.Schedules
{
    public class BackupPathMapper : IBackupPathMapper
    {
        private readonly INodeService _nodeService;
        private readonly IFileSystem _fileSystem;
        private readonly IEnvironment _environment;
        private readonly ICloudDriveStorageService _storageService;
        private readonly ILogger _logger;

        public BackupPathMapper([NotNull] INodeService nodeService, [NotNull] IFileSystem fileSystem,
            [NotNull] IEnvironment environment, [NotNull] ICloudDriveStorageService storageService, [NotNull] ILogger logger)
        {
            _nodeService = nodeService;
            _fileSystem = fileSystem;
            _environment = environment;
            _storageService = storageService;
            _logger = logger;
        }

        [CanBeNull]
        public async Task<IEnumerable<string>> GetCloudPathSegmentsFromNodeId([CanBeNull] string nodeId)
        {
            if (string.IsNullOrEmpty(nodeId))
            {
                return null;
            }

            PathNodeList parents;
            Node current;

            try
            {
                current = await _nodeService.GetNode(nodeId, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
                parents = await _nodeService.GetParents(current, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
            }
            catch (Exception e) when (e is NodeNotFoundException || e is AmazonHttpResponseException)
            {
                _logger.Error(e, $"Failed to get current node and/or parents for nodeId = '{nodeId}'");
                return null;
            }

            return GetCloudPathSegments(parents, current);
        }

        /// <summary>
        /// Only the parent folders of localPath are added, not its own name. For example,
        /// D:\Photos\2019 on a drive labelled Data gives Backup, the machine name, Data, Photos. A
        /// path under the user profile gives no label. The folder names below the profile are added
        /// without the profile path itself, so UserPath\Documents\Work gives Backup, the machine
        /// name, Documents.
        /// </summary>
        public IEnumerable<string> GetSuggestedCloudPathSegmentsForLocalPath([NotNull] string localPath)
        {
            var parentPath = PathEx.GetParentPathLong(localPath);

            var cloudPathSegments = new List<string>
                {"Backup", _environment.MachineName};

            // Add drive folder names, except for the special case of storing a shared folder inside the user profile path
            if (localPath == _fileSystem.UserPath || PathEx.IsPathChildOf(localPath, _fileSystem.UserPath) == false)
            {
                var driveDetails = _fileSystem.GetDriveDetails(localPath);
                // The volume label segment is skipped when the drive details are null or the label
                // is empty.
                if (string.IsNullOrEmpty(driveDetails?.VolumeLabel) == false)
                {
                    cloudPathSegments.Add(driveDetails.VolumeLabel);
                }
            }
            BuildCloudPathSegments(parentPath, cloudPathSegments);

            return cloudPathSegments;
        }

        [CanBeNull]
        public async Task<Node> GetOrCreateBackupDestination([NotNull] IEnumerable<string> cloudPathSegments, string fromNodeId = null, bool throwOnFailure = false)
        {
            Node node;
            try
            {
                node = string.IsNullOrEmpty(fromNodeId)
                    ? await _nodeService.GetRootNode().ConfigureAwait(false)
                    : await _nodeService.GetNode(fromNodeId, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
            }
            catch (AmazonHttpResponseException ex)
            {
                _logger.Error(ex, $"Failed to get the start node '{fromNodeId}'");

                if (throwOnFailure)
                {
                    throw;
                }

                return null;
            }

            foreach (var cloudPathSegment in cloudPathSegments)
            {
                try
                {
                    // Skip the drive root segment when already positioned at the root node
                    if (cloudPathSegment.Equals("Amazon Drive"))
                    {
                        var rootNode = await _nodeService.GetRootNode().ConfigureAwait(false);
                        if (node.NodeId == rootNode.NodeId)
                        {
                            node = rootNode;
                            continue;
                        }
                    }

                    // Get or create subsequent folders, whilst maintaining human case for the folder to be created
                    Node nextPathNode = await _nodeService.GetNodeByNameAndParentIfExists(cloudPathSegment, node, NodeKind.Folder).ConfigureAwait(false);

                    if (nextPathNode == null)
                    {
                        nextPathNode = await _storageService.CreateFolder(cloudPathSegment, node.NodeId).ConfigureAwait(false);
                    }

                    node = nextPathNode;
                }
                catch (AmazonHttpResponseException ex)
                {
                    // node is never null here, because the start-node fetch returned early on
                    // failure. Even so, the null-conditional keeps the log call from throwing.
                    _logger.Error(ex, $"Failed to get or create a node for segment '{cloudPathSegment}' under parent node {node?.Name} | {node?.NodeId}");

                    if (throwOnFailure)
                    {
                        throw;
                    }

                    return null;
                }
            }

            return node;
        }

        /// <summary>
        /// The root node yields an empty list. Any other node yields the names of its non-root
        /// parents, in the order GetParents returns them, followed by its own name.
        /// </summary>
        private static IEnumerable<string> GetCloudPathSegments(PathNodeList parents, Node current)
        {
            var cloudPathSegments = new List<string>();

            if (current.IsRoot)
            {
                return cloudPathSegments;
            }

            cloudPathSegments.AddRange(parents.Where(x => x.IsRoot == false).Select(x => x.Name));
            cloudPathSegments.Add(current.Name);

            return cloudPathSegments;
        }

        /// <summary>
        /// Recurses to the top first and adds each name on the way back, so segments come out
        /// top-down. The recursion stops at an empty path, at a drive root such as D:\, or at the
        /// user profile path. None of these stopping points is added as a segment.
        /// </summary>
        private void BuildCloudPathSegments([CanBeNull] string currentPath, ICollection<string> cloudPathSegments)
        {
            if (string.IsNullOrEmpty(currentPath) || currentPath == Path.GetPathRoot(currentPath) || currentPath == _fileSystem.UserPath)
            {
                // recursion is done
                return;
            }

            var parentPath = PathEx.GetParentPathLong(currentPath);

            // continue up through the tree
            BuildCloudPathSegments(parentPath, cloudPathSegments);

            cloudPathSegments.Add(PathEx.GetFileName(currentPath));
        }
    }
}
