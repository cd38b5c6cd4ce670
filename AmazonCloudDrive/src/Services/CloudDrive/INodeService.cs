/*
 * Declares read access to the cloud node tree: single nodes, the root, parents, children as a full
 * list or in pages, child counts, deletion and trash checks, and album metadata. Most lookups take
 * a NodeSource that defaults to NetworkIfNotInDatabase, so callers choose between the local
 * database and the network. Child queries filter by NodeStatus.Available unless told otherwise.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.UI;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.CloudDrive;

public interface INodeService
{
    bool EnableGetChildrenPaginated { get; }

    Task<NodeBranch> GetNodeBranch(string nodeId);

    Task<NodeBranch> GetRootBranch();

    Task<Node> GetNode(string nodeId, NodeSource source = NodeSource.NetworkIfNotInDatabase);

    Task<Node> GetNodeByNameAndParentIfExists(string name, Node parentNode, string nodeKind);

    /// <summary>
    /// Synchronous lookup; the out node is marked CanBeNull and may be null.
    /// </summary>
    bool TryGetNode(string nodeId, [CanBeNull] out Node node);

    Task<Node> GetRootNode();

    Task<PathNodeList> GetParents(Node childNode, NodeSource source = NodeSource.NetworkIfNotInDatabase);

    Task<Node> GetParent(string childNodeId, string nodeKind = NodeKind.Folder, string status = null,
        NodeSource source = NodeSource.NetworkIfNotInDatabase);

    Task<List<Node>> GetChildren(string nodeId, string nodeKind = null, string status = NodeStatus.Available,
        NodeSource source = NodeSource.NetworkIfNotInDatabase);

    /// <summary>
    /// startToken defaults to null for the first page; the returned NextToken is the value to pass
    /// as startToken on the next call.
    /// </summary>
    Task<(List<Node> Children, string NextToken)> GetChildrenPaginated(string nodeId, string nodeKind = null,
        string status = NodeStatus.Available, NodeSource source = NodeSource.NetworkIfNotInDatabase,
        string startToken = null);

    /// <summary>
    /// Returns no value, so any result must be written into the passed PathNode or elsewhere.
    /// </summary>
    Task CalculatePathNodeSize(PathNode pathNode);

    Task<int> GetDirectChildCount(string nodeId, string nodeKind = null, string status = NodeStatus.Available,
        NodeSource source = NodeSource.NetworkIfNotInDatabase);

    /// <summary>
    /// Unlike GetDirectChildCount, this takes no NodeSource and has only the network in its name.
    /// </summary>
    public Task<int> GetDirectChildCountFromNetwork(string nodeId, string nodeKind = null,
        string status = NodeStatus.Available);

    Task<bool> IsOrphanNode(Node node);

    Task<bool> IsNodeDeleted(Node node, NodeSource source = NodeSource.NetworkIfNotInDatabase);

    Task<bool> IsNodeDeleted(string nodeId, NodeSource source = NodeSource.NetworkIfNotInDatabase);

    Task<bool> IsNodeUnavailable(string nodeId, NodeSource source = NodeSource.NetworkIfNotInDatabase);
    Task<bool> IsAvailableNodeInTrash(Node node);

    Task<IEnumerable<AlbumMetadata>> GetAllAlbumMetadata();
}
