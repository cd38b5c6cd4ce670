/*
 * Resolves cloud drive nodes, their parents and their children by checking a short-lived in-memory
 * cache, then the local database, then the remote service, and saves anything fetched from the
 * network back into the database and cache. Subscriptions made in the constructor keep that state
 * current: database node changes evict cached nodes, the changes service's completion flag decides
 * whether child lookups must bypass the database, and any reported changes clear the folder-size
 * cache. Folder sizes for a browsed branch are computed in the background and kept in a bounded
 * LRU cache. The latest root stats are replayed to decide whether non-root folders skip sizing.
 * Child-count checks against the network mark folders whose database children disagree, so the
 * next paginated listing of those folders goes to the network.
 */
using Akavache;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.Services.Weblab;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.CloudDrive;
using JetBrains.Annotations;
using System.Reactive;
using Splat;
using System.Linq.Expressions;
using System.Reactive.Subjects;

namespace Amazon.CloudDrive.Services.CloudDrive
{

    public class NodeService : INodeService, IDisposable
    {
        /// <summary>
        /// Expiry given to every node inserted into _cache, so a cached node is served for at most
        /// 30 seconds before the database or service is consulted again.
        /// </summary>
        private static readonly TimeSpan CacheTimeOut = TimeSpan.FromSeconds(30);
        private const string PhotosOnlyFilter = "kind:FILE AND contentProperties.contentType:image*";

        // The following is set based on the root nodes on: 99% of customers
        // The idea is to allow us to not loose any information for 99% of customers but allow us to bailout for the rest
        // Until a proper strategy to deal with really large libraries is made in the future.
        private const int BailoutLibrarySize = 157255;

        private readonly ICloudDriveService _cloudDriveService;
        private readonly ICloudDriveDatabase _cloudDriveDatabase;
        private readonly IThumbnailService _thumbnailService;
        private readonly IDisposable _nodesChangedSubscription;
        private readonly IDisposable _getChangesCompletedSubscription;
        private readonly IDisposable _changesFoundSubscription;
        private readonly IAppSettings _appSettings;
        private readonly IRemoteExperimentHelper _remoteExperimentHelper;
        /// <summary>
        /// Node cache keyed by node id. Entries are written by GetNode and
        /// GetNodeByNameAndParentIfExists and evicted early by InvalidateNodeCache when the
        /// database reports changed nodes.
        /// </summary>
        private readonly InMemoryBlobCache _cache;
        private const int MaxCachedNodeSizes = 1000; // if we reach stats for 1000 nodes, the node cache will start overwriting older items at random
        /// <summary>
        /// Folder stats per node id, bounded to MaxCachedNodeSizes entries. It is emptied whenever
        /// the changes service reports a positive change count, so sizes are recomputed after any
        /// sync that found changes.
        /// </summary>
        private readonly ICache<string, CloudDriveDatabase.FolderStats> _nodeSizeCache;
        /// <summary>
        /// Replays only the most recent root stats, so a waiter in ShouldBailOutOfFolderStats that
        /// subscribes after the root was sized still receives them at once. Values are published
        /// only by CalculatePathNodeSize for a root node.
        /// </summary>
        private readonly ISubject<CloudDriveDatabase.FolderStats> _rootNodeStats;
        /// <summary>
        /// Mirrors the changes service's Completed stream. While it is false during a cold boot,
        /// ForceLoadFromNetwork sends child and count queries to the network instead of a possibly
        /// stale database.
        /// </summary>
        private bool _firstGetChangesCompleted;
        /// <summary>
        /// Node ids whose network child count differed from the database count.
        /// GetChildrenPaginated loads these from the network until a listing returns no next token.
        /// </summary>
        private readonly HashSet<string> _refreshNodeChildren;

        public NodeService(ICloudDriveService cloudDriveService,
                           ICloudDriveDatabase cloudDriveDatabase,
                           ICloudDriveChangesService changesService,
                           IThumbnailService thumbnailService,
                           IAppSettings appSettings,
                           IRemoteExperimentHelper remoteExperimentHelper)
        {
            _refreshNodeChildren = new HashSet<string>();
            _cloudDriveService = cloudDriveService;
            _cloudDriveDatabase = cloudDriveDatabase;
            _thumbnailService = thumbnailService;
            _cache = new InMemoryBlobCache();
            _nodeSizeCache = new LRUCache<string, CloudDriveDatabase.FolderStats>(MaxCachedNodeSizes);
            _rootNodeStats = new ReplaySubject<CloudDriveDatabase.FolderStats>(1);
            _appSettings = appSettings;
            _remoteExperimentHelper = remoteExperimentHelper;

            // The three subscriptions made here are released in Dispose.
            _nodesChangedSubscription = cloudDriveDatabase.NodeChanged.Subscribe(InvalidateNodeCache);
            _getChangesCompletedSubscription = changesService.Completed.Subscribe(completed => _firstGetChangesCompleted = completed);
            // Zero-change notifications are filtered out, so an empty sync keeps the computed
            // folder sizes.
            _changesFoundSubscription = changesService.ChangesFound.Where(count => count > 0).Subscribe(_ => _nodeSizeCache.Clear());
        }

        /// <summary>
        /// True only when the experiment treatment string equals "T1". Any other value, including
        /// null, selects the non-paginated path, for example the database-first child count in
        /// GetAllAlbumMetadata.
        /// </summary>
        public bool EnableGetChildrenPaginated => _remoteExperimentHelper.GetTreatment(_appSettings.EnableGetChildrenPaginated) == "T1";

        /// <summary>
        /// Read on each call rather than cached, so it switches off once the first changes sync
        /// reports completion.
        /// </summary>
        private bool ForceLoadFromNetwork => _firstGetChangesCompleted == false && (BootPerformanceTasks.ColdBoot == true);

        /// <summary>
        /// Runs as the NodeChanged handler. The subscription does not wait for the invalidation to
        /// finish.
        /// </summary>
        private async void InvalidateNodeCache(IList<Node> nodes)
        {
            var keys = nodes.Select(x => x.NodeId).ToList();
            // An empty change batch returns before touching the cache.
            if (keys.Count == 0)
            {
                return;
            }
            await _cache.InvalidateObjects(keys);
        }

        /// <summary>
        /// Returns the branch before any sizes are known. Sizing for parents, current and children
        /// is started in the background and fills in Size, Count or StatsBailed on those PathNode
        /// objects later. The current node's depth equals the number of parents and children get
        /// one more: with parents [root, A], current is depth 2 and its folder children depth 3.
        /// </summary>
        public async Task<NodeBranch> GetNodeBranch(string nodeId)
        {
            var current = await GetNode(nodeId).ConfigureAwait(false);
            var parents = await GetParents(current).ConfigureAwait(false);
            // Rebuilds each parent as a new PathNode with the same node and depth, and sizing then
            // runs on these objects.
            parents = new PathNodeList(parents.Select(p => new PathNode(p.Node, p.Depth, null, null)).ToList());
            parents.ForEach(parent => CalculatePathNodeSize(parent).InBackground());
            var currentPathNode = new PathNode(current, parents.Count, null, null);
            CalculatePathNodeSize(currentPathNode).InBackground();
            // Only FOLDER children are loaded, through the database-first GetChildren path, and
            // are then sorted by name.
            var currentChildren = await GetChildren(nodeId, nodeKind: "FOLDER").ConfigureAwait(false);
            var branch = new NodeBranch
            {
                Parents = parents,
                Current = currentPathNode,
                Children = currentChildren
                            .Select(c => new PathNode(c, currentPathNode.Depth + 1, null, null))
                            .OrderBy(x => x.Name)
                            .ToList()
            };
            // Calculate the children size
            branch.Children.ForEach(child => CalculatePathNodeSize(child).InBackground());
            return branch;
        }

        /// <summary>
        /// The root is never skipped. Any other folder waits up to 30 seconds for the latest root
        /// stats and skips sizing if none arrive, if those stats belong to a node other than the
        /// database root, or if the root count exceeds BailoutLibrarySize. For example, a root
        /// count of 200000 makes every non-root folder bail.
        /// </summary>
        private async Task<bool> ShouldBailOutOfFolderStats(PathNode pathNode)
        {
            if (pathNode.IsRoot)
            {
                return false;
            }
            try
            {
                // Take(1) on the replay subject completes immediately once any root stats exist,
                // so the timeout only matters before the root has been sized.
                var stats = await _rootNodeStats.Take(1).Timeout(TimeSpan.FromSeconds(30));
                return stats.NodeId != _cloudDriveDatabase.RootNode.NodeId || stats.Count > BailoutLibrarySize;
            }
            catch (TimeoutException)
            {
                return true;
            }
        }

        /// <summary>
        /// A null node is ignored. A cache hit skips both the bail check and the query. On a miss
        /// the database query runs on the thread pool, its result is cached, and its run time is
        /// reported as a health metric. Root stats are published on hits as well as misses.
        /// </summary>
        public async Task CalculatePathNodeSize(PathNode pathNode)
        {
            var node = pathNode.Node;
            if (node != null)
            {
                CloudDriveDatabase.FolderStats stats;
                if (!_nodeSizeCache.TryGet(node.NodeId, out stats))
                {
                    if (await ShouldBailOutOfFolderStats(pathNode).ConfigureAwait(false))
                    {
                        // Size and Count stay unset. StatsBailed is the only signal to the
                        // consumer that sizing was skipped.
                        pathNode.StatsBailed = true;
                        return;
                    }

                    stats = await Task.Run(() => _cloudDriveDatabase.GetFolderStats(node)).ConfigureAwait(false);
                    _nodeSizeCache.Put(node.NodeId, stats);
                    var timingThreshold = _appSettings.CloudPickerNodeSizingTimeoutInMilliseconds;
                    // The threshold only chooses the metric pivot, and the query is not cancelled.
                    // With a threshold of 500 and a query time of 620, the sample is filed as
                    // timed out.
                    var didTimeout = stats.QueryRunTimeInMilliseconds > timingThreshold;
                    App.AddHealthMetricWithPivot(HealthMetrics.DownloadPicker.FolderStatsQueryTime, didTimeout ? Pivots.DownloadPicker.FolderStatsDidTimeout : Pivots.DownloadPicker.FolderStatsDidNotTimeout,
                        stats.QueryRunTimeInMilliseconds);
                }
                pathNode.Size = stats.Size;
                pathNode.Count = stats.Count;
                // Publishing here releases non-root sizing calls waiting in
                // ShouldBailOutOfFolderStats. GetNodeBranch starts the parents, root first, before
                // the children.
                if (node.IsRoot)
                {
                    _rootNodeStats.OnNext(stats);
                }
            }
        }

        public async Task<NodeBranch> GetRootBranch()
        {
            var child = await GetRootNode().ConfigureAwait(false);
            // An empty id means GetRootNode returned its placeholder after a failed service call.
            // The branch then has no parents, no children and no sizing.
            if (String.IsNullOrEmpty(child.NodeId))
            {
                return new NodeBranch
                {
                    Current = new PathNode(child, 0, null, null),
                    Children = new List<PathNode>()
                };
            }
            return await GetNodeBranch(child.NodeId).ConfigureAwait(false);
        }

        /// <summary>
        /// A database root is returned without a network call. Otherwise the first node from an
        /// isRoot:true query is saved, so later calls are served from the database.
        /// </summary>
        public async Task<Node> GetRootNode()
        {
            if (_cloudDriveDatabase.HasRootNode)
            {
                return _cloudDriveDatabase.RootNode;
            }

            var response = await _cloudDriveService.ListNodes("isRoot:true").ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                var data = response.Data;
                var node = data.Data.FirstOrDefault();
                _cloudDriveDatabase.SaveNode(node);
                return node;
            }
            // Placeholder for a failed lookup, recognised by GetRootBranch through its null id.
            return new Node { Name = string.Empty, NodeId = null, Kind = "FOLDER", IsRoot = true };
        }

        [CanBeNull]
        public async Task<Node> GetNodeByNameAndParentIfExists(string name, Node parentNode, string nodeKind)
        {
            // Searches cached nodes for one listing parentNode among its parents with the same
            // name and kind. parentNode must be non-null because its id is read here.
            var matchingNodeInCache = await _cache.GetObject<Node>(n => n.Parents.Contains(parentNode.NodeId) && n.Name == name && n.Kind == nodeKind);
            if (matchingNodeInCache != null)
            {
                return matchingNodeInCache;
            }
            // Otherwise go to the database
            var node = _cloudDriveDatabase.GetNodeByNameAndParentIfExists(name, parentNode.NodeId, nodeKind);
            if (node != null)
            {
                // Only database hits are cached here. A null result is returned as is and nothing
                // is cached.
                await _cache.InsertObject(node.NodeId, node, CacheTimeOut);
            }
            return node;
        }

        /// <summary>
        /// Blocks on GetNode through Result. Any failure, whether not found, network or wrapped
        /// exception, returns false with node left null.
        /// </summary>
        public bool TryGetNode(string nodeId, [CanBeNull] out Node node)
        {
            node = null;
            try
            {
                node = GetNode(nodeId, NodeSource.NetworkIfNotInDatabase).Result;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // Clients should call this method with ConfigureAwait(false)
        public async Task<Node> GetNode(string nodeId, NodeSource source = NodeSource.NetworkIfNotInDatabase)
        {
            // Any source other than Network tries the cache and then the database before the
            // service. Network goes straight to the service and skips both local stores.
            Require.IsNotNullOrWhiteSpace(nodeId, "nodeId");
            Node node = null;
            if (source != NodeSource.Network)
            {
                node = await _cache.TryGetObject<Node>(nodeId);
                if (node != null)
                {
                    return node;
                }
                // Get the node from the database
                node = _cloudDriveDatabase.GetNodeByNodeId(nodeId);
                if (node != null)
                {
                    // Database hits are cached so repeated lookups inside the 30 second window
                    // avoid the database.
                    await _cache.InsertObject(nodeId, node, CacheTimeOut);
                    return node;
                }
            }

            // Retrieve the node from service
            var response = await _cloudDriveService.GetNode(nodeId).ConfigureAwait(false);
            if (response.IsSuccessStatusCode)
            {
                node = (Node)response;
                // Network results are written to both the database and the cache before returning.
                _cloudDriveDatabase.SaveNode(node);
                await _cache.InsertObject(nodeId, node, CacheTimeOut);
                return node;
            }
            // Only a 404 becomes NodeNotFoundException, which callers such as GetParent and
            // IsNodeDeleted catch. Other failures throw the response's own exception.
            if (response.StatusCode == HttpStatusCode.NotFound)
            {
                throw new NodeNotFoundException($"Could not find node for {nodeId}.", response.ToException());
            }
            throw response.ToException();
        }

        // Find the folder parents for the given node, ordered from the root down to the direct parent.
        // Clients should call this method with ConfigureAwait(false)
        public async Task<PathNodeList> GetParents(Node childNode, NodeSource source = NodeSource.NetworkIfNotInDatabase)
        {
            // Walks up one FOLDER parent at a time. The first lookup returns null only when the
            // child itself is root, which gives an empty list. The loop ends on reaching the root,
            // which is added last. A file under /A/B collects B, A, root, then reverses to [root,
            // A, B]. A parent lookup that finds nothing throws NodeNotFoundException to the
            // caller.
            var nodes = new List<Node>();
            Node node = await GetParent(childNode.NodeId, "FOLDER", source: source).ConfigureAwait(false);

            if (node == null) return new PathNodeList();
            while (node != null && !node.IsRoot)
            {
                nodes.Add(node);
                node = await GetParent(node.NodeId, "FOLDER", source: source).ConfigureAwait(false);
            }

            nodes.Add(node);
            nodes.Reverse();
            return new PathNodeList(nodes);
        }

        // Clients should call this method with ConfigureAwait(false)
        public async Task<bool> IsOrphanNode(Node node)
        {
            try
            {
                var pathNodeList = await GetParents(node, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
                // A NodeNotFoundException raised anywhere on the walk up also counts as orphaned.
                return !pathNodeList.Any(x => x.IsRoot); // orphan nodes do not have a path to root
            }
            catch (NodeNotFoundException)
            {
                return true;
            }
        }

        // Clients should call this method with ConfigureAwait(false)
        public async Task<bool> IsAvailableNodeInTrash(Node node)
        {
            try
            {
                var pathNodeList = await GetParents(node, NodeSource.NetworkIfNotInDatabase).ConfigureAwait(false);
                // A missing ancestor makes the node count as not in trash.
                return node.Status == "AVAILABLE" && pathNodeList.Any(x => x.Node.Status != "AVAILABLE");  // A node is considered in trash if any of its parent is in a different state other than AVAILABLE
            }
            catch (NodeNotFoundException)
            {
                return false;
            }
        }

        public async Task<bool> IsNodeDeleted([CanBeNull] Node node, NodeSource source = NodeSource.NetworkIfNotInDatabase)
        {
            // A null node and a missing parent both count as not deleted.
            if (node == null)
            {
                return false;
            }

            // The node's own status is checked first so that trashed or purged nodes avoid the
            // parent walk.
            if (node.Status == "TRASH" || node.Status == "PURGED")
            {
                return true;
            }

            // to keep backwards compatibility we are still checking parents status in case the child node doesn't have status
            try
            {
                var pathNodeList = await GetParents(node, source).ConfigureAwait(false);
                return pathNodeList.Any(x => x.Node?.Status == "TRASH" || x.Node?.Status == "PURGED");
            }
            catch (NodeNotFoundException)
            {
                return false;
            }
        }

        public async Task<bool> IsNodeDeleted([CanBeNull] string nodeId, NodeSource source = NodeSource.NetworkIfNotInDatabase)
        {
            // An empty id or an unknown node counts as not deleted. IsNodeUnavailable instead
            // treats an unknown node as unavailable.
            if (string.IsNullOrEmpty(nodeId))
            {
                return false;
            }

            Node node;
            try
            {
                node = await GetNode(nodeId, source).ConfigureAwait(false);
            }
            catch (NodeNotFoundException)
            {
                return false;
            }

            return await IsNodeDeleted(node, source).ConfigureAwait(false);
        }

        // Clients should call this method with ConfigureAwait(false)
        public async Task<bool> IsNodeUnavailable(string nodeId, NodeSource source = NodeSource.NetworkIfNotInDatabase)
        {
            // Unavailable means missing, null or deleted, using the same source for the node and
            // its parents.
            try
            {
                Node node = await GetNode(nodeId, source).ConfigureAwait(false);
                return node == null || await IsNodeDeleted(node, source).ConfigureAwait(false);
            }
            catch (NodeNotFoundException)
            {
                return true;
            }
        }

        // Get the parent node of the specified child id. This method checks the child's parents for one that matches "kind" and "status" (if specified).
        // Clients should call this method with ConfigureAwait(false)
        [ItemCanBeNull]
        public async Task<Node> GetParent(string childNodeId, string nodeKind = "FOLDER", string status = null, NodeSource source = NodeSource.NetworkIfNotInDatabase)
        {
            // Only the node's direct parents are examined, in their listed order, and parents that
            // cannot be found are skipped. Because && binds tighter than ||, a parent matches when
            // it is root, when both nodeKind and status are null, or when its kind equals nodeKind
            // and status is null or equal. If no parent matches, NodeNotFoundException is thrown.
            var node = await GetNode(childNodeId, source).ConfigureAwait(false);
            if (node.IsRoot)
            {
                return null;
            }
            var nodeQueue = new Queue<string>(node.Parents);

            while (nodeQueue.Count > 0)
            {
                var nodeId = nodeQueue.Dequeue();
                try
                {
                    node = await GetNode(nodeId, source).ConfigureAwait(false);
                    if (node.IsRoot || (nodeKind == null && status == null) || (nodeKind != null && node.Kind == nodeKind) && (status == null || node.Status == status))
                    {
                        // Found the parent
                        return node;
                    }
                }
                catch (NodeNotFoundException)
                {
                    // Do nothing
                }
            }

            throw new NodeNotFoundException(
                $"Could not find a parent node for {childNodeId} that had a kind of {nodeKind ?? "null"} and a status of {status ?? "null"}.");
        }

        // Clients should call this method with ConfigureAwait(false)
        public async Task<List<Node>> GetChildren(string nodeId, string nodeKind = null, string status = "AVAILABLE", NodeSource source = NodeSource.NetworkIfNotInDatabase)
        {
            var nodes = new List<Node>();
            // A network result replaces the database result when the source is Network, or when
            // the source is NetworkIfNotInDatabase and the database returned null or no rows. An
            // empty folder therefore goes to the network on every such call.
            source = ForceLoadFromNetwork ? NodeSource.Network : source;
            if (source != NodeSource.Network)
            {
                nodes = _cloudDriveDatabase.GetChildNodes(nodeId, nodeKind, status);
                App.AddHealthMetric(HealthMetrics.NodeChildren.Database, 1);
            }
            if (source == NodeSource.Network || (source == NodeSource.NetworkIfNotInDatabase && (nodes?.Count ?? 0) <= 0))
            {
                string nextToken = null;
                nodes = new List<Node>();

                do
                {
                    // Filter example: FOLDER and AVAILABLE give "kind:FOLDER AND
                    // status:AVAILABLE". Status alone gives "status:AVAILABLE", and two nulls give
                    // no filter.
                    var filter = nodeKind != null ? "kind:" + nodeKind : null;
                    filter = status != null ? (filter == null ? "status:" + status : string.Concat(filter, " AND status:", status)) : filter;
                    var response = await _cloudDriveService.ListChildren(nodeId, filter, nextToken).ReturnOrThrowExceptionOnFailure().ConfigureAwait(false);
                    var data = response.Data;
                    nextToken = data.NextToken;
                    // Each page is saved before the next request, so pages fetched before a
                    // failure stay in the database.
                    _cloudDriveDatabase.SaveNode(data.Data);
                    nodes.AddRange(data.Data);
                    
                }
                while (!string.IsNullOrWhiteSpace(nextToken));
                
                App.AddHealthMetric(HealthMetrics.NodeChildren.Network, 1);
            }
            return nodes;
        }

        // Clients should call this method with ConfigureAwait(false)
        public async Task<(List<Node> Children, string NextToken)> GetChildrenPaginated(
            string nodeId,
            string nodeKind = null,
            string status = "AVAILABLE",
            NodeSource source = NodeSource.NetworkIfNotInDatabase,
            string startToken = default)
        {
            var nodes = new List<Node>();
            // An empty start token is normalised to null so that it does not force a network load.
            string nextToken = string.IsNullOrEmpty(startToken) ? null : startToken;
            // A continuation token forces the network because the database has no pages. Folders
            // flagged by GetDirectChildCountFromNetwork are forced there too.
            source = ForceLoadFromNetwork || _refreshNodeChildren.Contains(nodeId) || nextToken != null ? NodeSource.Network : source;
            if (source != NodeSource.Network)
            {
                // for future, when there will be an ensure paginated version, nextToken of returned result also needs to be stored and returned
                nodes = _cloudDriveDatabase.GetChildNodes(nodeId, nodeKind, status);
                App.AddHealthMetric(HealthMetrics.NodeChildren.Database, 1);
            }
            if (source == NodeSource.Network || (source == NodeSource.NetworkIfNotInDatabase && (nodes?.Count ?? 0) <= 0))
            {
                nodes = new List<Node>();
                var filter = nodeKind != null ? "kind:" + nodeKind : null;
                filter = status != null ? (filter == null ? "status:" + status : string.Concat(filter, " AND status:", status)) : filter;
                var response = await _cloudDriveService.ListChildren(nodeId, filter, nextToken).ReturnOrThrowExceptionOnFailure().ConfigureAwait(false);
                var data = response.Data;
                nextToken = data.NextToken;
                _cloudDriveDatabase.SaveNode(data.Data);
                nodes.AddRange(data.Data);

                // The refresh flag is cleared only after the last page. Until then, every call for
                // a flagged folder, including its first page, keeps reading from the network.
                if (string.IsNullOrEmpty(nextToken))
                {
                    _refreshNodeChildren.Remove(nodeId);
                }
                App.AddHealthMetric(HealthMetrics.NodeChildren.Network, 1);
            }
            return (nodes, nextToken);
        }

        // Clients should call this method with ConfigureAwait(false)
        public async Task<int> GetDirectChildCount(
            string nodeId, 
            string nodeKind = null, 
            string status = "AVAILABLE",
            NodeSource source = NodeSource.NetworkIfNotInDatabase)
        {
            // Same source choice as GetChildren. The network is queried when the database count is
            // below 1 under NetworkIfNotInDatabase.
            var count = 0;
            source = ForceLoadFromNetwork ? NodeSource.Network : source;
            if (source != NodeSource.Network)
            {
                count = _cloudDriveDatabase.GetDirectChildNodeCount(nodeId, nodeKind, status);
                App.AddHealthMetric(HealthMetrics.NodeChildren.Database, 1);
            }

            if (source == NodeSource.Network || (source == NodeSource.NetworkIfNotInDatabase && count < 1))
            {
                var filter = nodeKind != null ? "kind:" + nodeKind : null;
                filter = status != null ? (filter == null ? "status:" + status : string.Concat(filter, " AND status:", status)) : filter;
                // Only one item is requested. The count is read from the response's Count value,
                // not from the number of items returned.
                var response = await _cloudDriveService.ListChildren(
                    nodeId,
                    filters: filter,
                    limit: 1).ReturnOrThrowExceptionOnFailure().ConfigureAwait(false);
                var data = response.Data;

                count = data.Count;
                App.AddHealthMetric(HealthMetrics.NodeChildren.Network, 1);
            }
            return count;
        }

        // Clients should call this method with ConfigureAwait(false)
        public async Task<int> GetDirectChildCountFromNetwork(string nodeId, string nodeKind = null, string status = "AVAILABLE")
        {
            // Always queries the network and then compares with the database count for the same
            // filter.
            var filter = nodeKind != null ? "kind:" + nodeKind : null;
            filter = status != null ? (filter == null ? "status:" + status : filter + " AND status:" + status) : filter;
            var response = await _cloudDriveService.ListChildren(
                nodeId,
                filters: filter,
                limit: 1).ReturnOrThrowExceptionOnFailure().ConfigureAwait(false);
            var data = response.Data;

            var count = data.Count;
            var dbCount = _cloudDriveDatabase.GetDirectChildNodeCount(nodeId, nodeKind, status);
            // A mismatch flags the folder for a network reload in GetChildrenPaginated. For
            // example, a network count of 12 against 10 in the database records a discrepancy of
            // 2. A match clears the flag.
            if (count != dbCount)
            {
                _refreshNodeChildren.Add(nodeId);
                App.AddHealthMetricWithPivot(HealthMetrics.NodeChildren.ChildrenCount, Pivots.CountStatus.DiscrepancyFound, Math.Abs(count - dbCount));
            }
            else
            {
                _refreshNodeChildren.Remove(nodeId);
            }
            App.AddHealthMetric(HealthMetrics.NodeChildren.Network, 1);

            return count;
        }

        /// <summary>
        /// Releases the node cache and the three constructor subscriptions.
        /// </summary>
        public void Dispose()
        {
            _cache?.Dispose();
            _nodesChangedSubscription?.Dispose();
            _getChangesCompletedSubscription?.Dispose();
            _changesFoundSubscription.Dispose();
        }

        public async Task<IEnumerable<AlbumMetadata>> GetAllAlbumMetadata()
        {
            var albumMetadata = new List<AlbumMetadata>();
            // Albums are read from the database as available VISUAL_COLLECTION nodes and processed
            // one at a time, so each count request completes before the next album starts.
            foreach (var album in _cloudDriveDatabase.ListNodes(kind: "VISUAL_COLLECTION", status: "AVAILABLE"))
            {
                var covers = _thumbnailService.GetAlbumCovers(album.NodeId);
                // With the paginated experiment on, counts come from the network, which also flags
                // albums whose database children differ. Otherwise the database count is used
                // first.
                var directChildCount = EnableGetChildrenPaginated ?
                    await GetDirectChildCountFromNetwork(album.NodeId).ConfigureAwait(false) :
                    await GetDirectChildCount(album.NodeId).ConfigureAwait(false);

                albumMetadata.Add(new AlbumMetadata(album.NodeId, album.Name, directChildCount, covers, album.CreatedDate));
            }

            return albumMetadata;
        }

    }
}
