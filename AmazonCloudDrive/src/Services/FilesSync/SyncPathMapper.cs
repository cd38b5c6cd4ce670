using System;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FilesSync
{
    /// <summary>
    /// Maps between local paths under the sync folder and cloud nodes. Local paths are always
    /// rooted at BasePath, and cloud paths always start with the separator.
    /// </summary>
    public class SyncPathMapper : ISyncPathMapper
    {
        private readonly IAppSyncFolder _syncFolder;
        private readonly INodeService _nodeService;
        private readonly IFilesSyncMetadata _metadata;
        private readonly IFilesSyncDatabase _syncDatabase;

        public SyncPathMapper(IAppSyncFolder syncFolder, INodeService nodeService, IFilesSyncMetadata metadata, IFilesSyncDatabase syncDatabase)
        {
            if (syncFolder == null)
                throw new ArgumentNullException("syncFolder", "[NullGuard] syncFolder is null.");

            if (nodeService == null)
                throw new ArgumentNullException("nodeService", "[NullGuard] nodeService is null.");

            if (metadata == null)
                throw new ArgumentNullException("metadata", "[NullGuard] metadata is null.");

            if (syncDatabase == null)
                throw new ArgumentNullException("syncDatabase", "[NullGuard] syncDatabase is null.");

            _syncFolder = syncFolder;
            _nodeService = nodeService;
            _metadata = metadata;
            _syncDatabase = syncDatabase;
        }

        /// <summary>
        /// Every local path built here begins with this value.
        /// </summary>
        public string BasePath
        {
            get { return _syncFolder.Path; }
        }

        /// <summary>
        /// Gets the parent node for the <paramref name="path"/> specified.
        /// </summary>
        /// <param name="path">The path of which to retrieve the parent.</param>
        /// <returns>The parent node for the path specified. If the path is the sync folder itself, then null is returned.</returns>
        [ItemCanBeNull]
        public async Task<Node> GetParentNode(string path)
        {
            if (path == null)
                throw new ArgumentNullException("path", "[NullGuard] path is null.");

            // The sync folder itself has no parent node, so null is returned before the
            // containment check, which would otherwise reject it.
            if (_syncFolder.IsSyncFolder(path))
                return null;

            // Paths outside the sync folder cannot be mapped to a cloud parent and are rejected
            // rather than returning null.
            var isInSyncFolder = _syncFolder.IsInSyncFolder(path);
            if (!isInSyncFolder)
                throw new NotSupportedException($"the '{path}' must be in the sync folder of '{_syncFolder.Path}'.");

            var parentPath = PathEx.GetParentPath(path);

            // Local metadata is checked first; the sync database is consulted only when no
            // metadata exists for the parent path.
            var metadata = _metadata.Get(parentPath);
            string parentId = null;

            if (metadata == null)
            {
                // try to get from database
                var record = _syncDatabase.GetFileByLocalPath(parentPath);
                if (record == null)
                    throw new ParentPathNotSyncedException(parentPath);

                parentId = record.NodeId;
            }
            else
            {
                parentId = metadata.NodeId;
            }

            // Either source can hold a record whose node id is null; that is treated the same as a
            // parent that was never synced.
            if (parentId == null)
                throw new ParentPathNotSyncedException(parentPath);

            // The parent node is read from the database when present and fetched over the network
            // only otherwise, so this call can be slow or fail on network errors.
            var parent = await _nodeService.GetNode(parentId, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
            return parent;
        }

        /// <summary>
        /// Gets the local file system path of the <paramref name="node"/> specified.
        /// The value of the <paramref name="node"/>'s <see cref="Node.Name"/> is used when creating the returned path.
        /// The <paramref name="parents"/> must be certified by caller to be valid.
        /// </summary>
        /// <param name="node">The node of which to retrieve local path.</param>
        /// <param name="parents">The parent nodes of the <paramref name="node"/> specified.</param>
        /// <returns>The local path of the node specified.</returns>
        public string GetLocalPath([NotNull] Node node, [NotNull] PathNodeList parents)
        {
            if (node == null)
                throw new ArgumentNullException("node", "[NullGuard] node is null.");

            if (parents == null)
                throw new ArgumentNullException("parents", "[NullGuard] parents is null.");

            // The root node maps to the sync folder itself, with no name appended.
            if (node.IsRoot)
                return BasePath ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Services.FilesSync.SyncPathMapper::GetLocalPath(Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.CloudDrive.Model.PathNodeList)' is null.");

            var path = parents.GetRelativePath(PathEx.DirectorySeparatorString, PathEx.GetLocalName);
            // A bare separator means every parent is at the root, so it is dropped; otherwise the
            // join below would add a second separator before the name.
            if (path == PathEx.DirectorySeparatorString)
                path = string.Empty;

            // string.Join puts the separator before the name, so the result starts with a
            // separator, then BasePath is prefixed directly. For example, parents giving "\A\B"
            // and a node "c.jpg" yield BasePath + "\A\B\c.jpg".
            var p = string.Join(PathEx.DirectorySeparatorString, path, node.Name.GetLocalName());
            return BasePath + p ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Services.FilesSync.SyncPathMapper::GetLocalPath(Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.CloudDrive.Model.PathNodeList)' is null.");
        }

        /// <summary>
        /// Gets the local file system path of the <paramref name="node"/> specified.
        /// The value of the <paramref name="node"/>'s <see cref="Node.Name"/> is used when creating the returned path.
        /// </summary>
        /// <param name="node">The node of which to retrieve local path.</param>
        /// <returns>The local path of the node specified.</returns>
        public async Task<string> GetLocalPath([NotNull] Node node)
        {
            if (node == null)
                throw new ArgumentNullException("node", "[NullGuard] node is null.");

            // The root is returned before fetching parents, which saves a lookup for a node with
            // no parents.
            if (node.IsRoot)
                return BasePath ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.String> Amazon.CloudDrive.Services.FilesSync.SyncPathMapper::GetLocalPath(Amazon.CloudDrive.Services.CloudDrive.Model.Node)' is null.");

            // Parents are taken from the database when present, otherwise from the network; the
            // overload taking a parent list skips this lookup.
            PathNodeList parents = await _nodeService.GetParents(node, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
            return GetLocalPath(node, parents) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.String> Amazon.CloudDrive.Services.FilesSync.SyncPathMapper::GetLocalPath(Amazon.CloudDrive.Services.CloudDrive.Model.Node)' is null.");
        }

        public string GetCloudPath([NotNull] Node node, [NotNull] PathNodeList parents, [NotNull] string separator = "/")
        {
            if (node == null)
                throw new ArgumentNullException("node", "[NullGuard] node is null.");

            if (parents == null)
                throw new ArgumentNullException("parents", "[NullGuard] parents is null.");

            if (separator == null)
                throw new ArgumentNullException("separator", "[NullGuard] separator is null.");

            // The root maps to a lone separator, with no name appended.
            if (node.IsRoot)
                return separator;

            var path = parents.GetRelativePath(separator, null);
            // Same rule as for local paths: when all parents sit at the root the relative path is
            // only the separator and is dropped. For example, a root child "x" gives "/x" rather
            // than "//x".
            if (path == separator)
                path = string.Empty;

            // The cloud path uses the raw node name, unlike the local path, which uses the local
            // name form of each node and of the parents.
            var p = string.Join(separator, path, node.Name);

            return p ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Services.FilesSync.SyncPathMapper::GetCloudPath(Amazon.CloudDrive.Services.CloudDrive.Model.Node,Amazon.CloudDrive.Services.CloudDrive.Model.PathNodeList,System.String)' is null.");
        }

        public async Task<string> GetCloudPath([NotNull] Node node, string separator = "/")
        {
            if (node == null)
                throw new ArgumentNullException("node", "[NullGuard] node is null.");

            if (separator == null)
                throw new ArgumentNullException("separator", "[NullGuard] separator is null.");

            if (node.IsRoot)
                return separator;

            // Parents come from the database when present, otherwise from the network.
            var parents = await _nodeService.GetParents(node, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
            return GetCloudPath(node, parents, separator) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<System.String> Amazon.CloudDrive.Services.FilesSync.SyncPathMapper::GetCloudPath(Amazon.CloudDrive.Services.CloudDrive.Model.Node,System.String)' is null.");
        }
    }
}
