/*
 * Decides which cloud folders are synced, based on the excluded-folder records in the sync
 * database. A local path is answered by walking up its directories and asking the database about
 * each one, and the result is cached per path. A cloud node is answered by checking the excluded
 * node ids against the cloud database on a thread-pool thread, with no caching. Changes of
 * selection go through UpdateNode or ExcludeCloudFoldersInRoot, and each of these clears the path
 * cache after writing.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Model;

namespace Amazon.CloudDrive.StartupTasks
{
    /// <summary>
    /// Which cloud folders the sync folder holds: a folder is left out (an excluded-folder record
    /// of the sync database) with everything under it. Answers for local paths are cached until
    /// ResetCache (after the folders' cold boot) or a change of selection.
    /// </summary>
    public class SelectiveSyncService : ISelectiveSyncService
    {
        private const string FolderKind = "FOLDER";

        private readonly IFilesSyncDatabase _syncDatabase;
        private readonly ICloudDriveDatabase _cloudDatabase;
        private readonly ISyncPathMapper _pathMapper;
        private readonly ICloudDriveScannerService _cloudScanner;
        /// <summary>
        /// Keys are compared case-insensitively, so paths that differ only in letter case share one
        /// cached answer.
        /// </summary>
        private readonly ConcurrentDictionary<string, bool> _selectedPaths = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        public SelectiveSyncService(IFilesSyncDatabase syncDatabase, ICloudDriveDatabase cloudDatabase, ISyncPathMapper pathMapper, ICloudDriveScannerService cloudScanner)
        {
            _syncDatabase = syncDatabase ?? throw new ArgumentNullException(nameof(syncDatabase));
            _cloudDatabase = cloudDatabase ?? throw new ArgumentNullException(nameof(cloudDatabase));
            _pathMapper = pathMapper ?? throw new ArgumentNullException(nameof(pathMapper));
            _cloudScanner = cloudScanner ?? throw new ArgumentNullException(nameof(cloudScanner));
        }

        public void ResetCache()
        {
            _selectedPaths.Clear();
        }

        [Obsolete("Should use IsRecordSelected - only use if you are really sure")]
        public bool IsLocalPathSelected(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));

            // Concurrent first calls for the same path may each run the walk, but only one result
            // is stored.
            return _selectedPaths.GetOrAdd(path, p =>
            {
                // Checks the path, then each parent. For example, /Sync/A/B is checked, then
                // /Sync/A, /Sync and /, until GetDirectoryName gives null or empty. A single
                // excluded ancestor makes the path unselected.
                for (var current = p; !string.IsNullOrEmpty(current); current = Path.GetDirectoryName(current))
                {
                    if (_syncDatabase.IsFolderExcluded(current)) return false;
                }

                return true;
            });
        }

        public bool IsRecordSelected(FilesSyncRecord record)
        {
            if (record == null) throw new ArgumentNullException(nameof(record));

#pragma warning disable CS0618
            // A record with no local path counts as selected.
            return record.LocalPath == null || IsLocalPathSelected(record.LocalPath);
#pragma warning restore CS0618
        }

        public Task<bool> IsNodeSelected(Node node)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));

            // The excluded list is read fresh on every call.
            return Task.Run(() => IsSelected(node.NodeId, ExcludedNodeIds()));
        }

        public Task<NodeSelectionState> GetNodeSelectionState(Node node)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));

            return Task.Run(() =>
            {
                var excluded = ExcludedNodeIds();
                if (!IsSelected(node.NodeId, excluded)) return NodeSelectionState.NotSelected;

                // Looks for an excluded id, other than this node's own, for which ContainsNode(id,
                // node.NodeId) holds. The two flags are ORed, so callers must test with HasFlag
                // rather than equality.
                var childLeftOut = excluded.Any(id => id != node.NodeId && _cloudDatabase.ContainsNode(id, node.NodeId));
                return childLeftOut ? NodeSelectionState.Selected | NodeSelectionState.ChildNotSelected : NodeSelectionState.Selected;
            });
        }

        public async Task<bool> UpdateNode(Node node, bool selected, ExcludedFolderReason? reason = null)
        {
            if (node == null) throw new ArgumentNullException(nameof(node));

            // The folder's path in the sync folder, as IsFolderExcluded looks it up.
            var path = selected ? null : PathEx.NormalizePathWithTrailingSlash(await _pathMapper.GetLocalPath(node).ConfigureAwait(false));
            // Set only when this call writes a new record. An already-excluded folder leaves it
            // false, so it is not rescanned.
            var leftOutNow = false;
            var result = await Task.Run(() =>
            {
                var existing = _syncDatabase.GetExcludedFolderByNodeId(node.NodeId);
                if (selected)
                {
                    // The selection changes now: a folder made before it is no new cloud folder, so the
                    // passes that leave new cloud folders out (ExcludeNewCloudFolders) don't take it out again.
                    _syncDatabase.ExcludedFoldersLastModified = DateTimeOffset.UtcNow;
                    // True when nothing was excluded or the record was deleted. False only when
                    // the delete reports failure.
                    return existing == null || _syncDatabase.DeleteRecord(existing);
                }

                // An existing record counts as success and is left unchanged, so the path and
                // reason of the first exclusion stay. The assignment inside the expression runs
                // only when there is no record.
                return existing != null || (leftOutNow = _syncDatabase.SaveRecord(new ExcludedFolderRecord
                {
                    NodeId = node.NodeId,
                    Name = node.Name,
                    Path = path,
                    Reason = reason ?? default
                }));
            }).ConfigureAwait(false);
            // Cleared whether or not the write succeeded, so later path checks read the database
            // again.
            ResetCache();
            // Only a folder that was just left out, and whose sync record has LastSynced set, is
            // rescanned.
            if (leftOutNow && _syncDatabase.GetFileByNodeId(node.NodeId)?.LastSynced != null)
            {
                // The sync engine looks at the folder again: the local copy of a synced folder left out goes.
                _cloudScanner.ScanNode(node.NodeId);
            }

            return result;
        }

        public async Task<bool> UpdateNodes(List<Node> nodes, bool selected, ExcludedFolderReason? reason = null)
        {
            if (nodes == null) throw new ArgumentNullException(nameof(nodes));

            var result = true;
            foreach (var node in nodes)
            {
                // Nodes are updated one after another, and every node is tried even after a
                // failure. With &=, a single false makes the whole result false.
                result &= await UpdateNode(node, selected, reason).ConfigureAwait(false);
            }

            return result;
        }

        public void ExcludeCloudFoldersInRoot()
        {
            _syncDatabase.ExcludeCloudFoldersInRoot(_cloudDatabase);
            // The database call changes excluded records directly, so cached path answers must be
            // dropped afterwards.
            ResetCache();
        }

        /// <summary>
        /// Every cloud folder under the root with whether it is synced, parents before children.
        /// </summary>
        public List<SelectiveSyncNode> GetNodeSelectionSettings()
        {
            var excluded = ExcludedNodeIds();
            var result = new List<SelectiveSyncNode>();
            // With no root node the list is empty.
            if (!_cloudDatabase.HasRootNode) return result;

            // Breadth-first walk: a child is queued only after it is added, so each parent comes
            // before its children. A folder is unselected when it or any ancestor is excluded. For
            // example, an excluded root/A makes root/A/B false even without its own record.
            var pending = new Queue<(Node Folder, bool ParentSelected)>();
            pending.Enqueue((_cloudDatabase.RootNode, true));
            while (pending.Count > 0)
            {
                var (parent, parentSelected) = pending.Dequeue();
                foreach (var child in _cloudDatabase.GetChildNodes(parent.NodeId, FolderKind))
                {
                    var selected = parentSelected && !excluded.Contains(child.NodeId);
                    result.Add(new SelectiveSyncNode { NodeId = child.NodeId, Name = child.Name, Kind = child.Kind, ParentNodeId = parent.NodeId, IsSelected = selected });
                    pending.Enqueue((child, selected));
                }
            }

            return result;
        }

        private string[] ExcludedNodeIds()
        {
            // Records without a node id are dropped from the node-based checks.
            return _syncDatabase.ListExcludedFolders().Select(folder => folder.NodeId).Where(id => id != null).ToArray();
        }

        private bool IsSelected(string nodeId, string[] excludedNodeIds)
        {
            // With no excluded folders every node is selected and the cloud database is not
            // queried.
            return excludedNodeIds.Length == 0 || !_cloudDatabase.ContainsNode(nodeId, excludedNodeIds);
        }
    }
}
