/*
 * Declares the store of cloud node metadata: saving nodes singly or in batches, applying raw
 * change lists from a checkpointed change feed, finding nodes by id, name and parent, path or MD5,
 * listing children with paging, counting, and reading stats, cover and image records. Checkpoint,
 * last-completion time and cold-boot duration are read-write properties, so a caller can persist
 * where a change sync stopped and how long a cold boot took. NodeChanged publishes batches of
 * changed nodes to subscribers.
 */
using System;
using System.Collections.Generic;

using Amazon.CloudDrive.Database.CloudDrive;
using Amazon.CloudDrive.Services.CloudDrive.Model;

using JetBrains.Annotations;

using Newtonsoft.Json.Linq;

namespace Amazon.CloudDrive.Database;

public interface ICloudDriveDatabase
{
    DateTimeOffset? LastSessionPingReported { get; set; }

    bool HasRootNode { get; }

    bool HasVideoNodes();

    DateTimeOffset? LastGetChangesCompleted { get; set; }

    string? GetChangesCheckpoint { get; set; }

    TimeSpan? GetChangesColdBootTime { get; set; }

    /// <summary>
    /// Parent ids come as a params array, so a caller may pass none, one or several.
    /// </summary>
    bool ContainsNode(string nodeId, params string[] parentNodeIds);

    [CanBeNull]
    Node? GetNodeByNodeId(string nodeId);

    bool SaveNode(Node node);

    bool SaveNode(IList<Node> nodes);

    /// <summary>
    /// Takes untyped JSON change objects rather than Node values, plus a flag that marks a
    /// cold-boot batch.
    /// </summary>
    bool SaveNodeChanges(IList<JObject> changes, bool coldBoot);

    Node RootNode { get; }

    /// <summary>
    /// Status defaults to "AVAILABLE", while kind, skip and take default to null.
    /// </summary>
    public List<Node> GetChildNodes
        ( string            nodeId,
          string?           kind                                                                = null,
          string?           status                                                              = "AVAILABLE",
          int?              skip                                                                = null,
          int?              take                                                                = null );

    /// <summary>
    /// Unlike the child and list queries, both filters here default to null rather than
    /// "AVAILABLE".
    /// </summary>
    public int GetNodesCount( string? kind = null, string? status = null );

    int GetDirectChildNodeCount
        ( string  nodeId,
          string? kind   = null,
          string? status = "AVAILABLE" );

    List<Node> ListNodes
        ( string? kind   = null,
          string? status = "AVAILABLE",
          int?    skip   = null,
          int?    take   = null );

    [CanBeNull]
    Node? GetParentFolder( string nodeId );

    /// <summary>
    /// Returns a PathNodeList rather than a single node, and takes an optional node id as the
    /// starting point.
    /// </summary>
    PathNodeList GetPathNodes( string path, string? fromNodeId = null );

    [CanBeNull]
    Node? GetNodeByNameAndParentIfExists( string name, string parentNodeId, string nodeKind );

    bool NodeExistsWithMd5( string md5 );

    Node? GetNodeByMd5( string md5 );

    CloudStatsValue GetStats();

    bool HasNonMediaFiles();

    void DeleteAll();

    /// <summary>
    /// Each notification carries a list, so one event can report several nodes.
    /// </summary>
    IObservable<IList<Node>> NodeChanged { get; }

    IEnumerable<NodeCoverRecord> GetCovers( string albumNodeId );

    IEnumerable<string> GetNodesWithNoCovers();

    [CanBeNull]
    public NodeImageRecord? GetImageRecord( string nodeId );

    /// <summary>
    /// Returns the FolderStats type nested in CloudDriveDatabase, which ties this interface to that
    /// class.
    /// </summary>
    CloudDriveDatabase.FolderStats GetFolderStats( Node nodeId );
}
