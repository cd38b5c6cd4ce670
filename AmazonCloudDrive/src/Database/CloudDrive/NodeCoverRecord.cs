/*
 * Row of node_covers pairing a node with a cover node. Its key is NodeId followed by CoverNodeId
 * and is recomputed on every read; the empty setter throws away any key loaded from the table.
 */
using JetBrains.Annotations;
using System.Diagnostics.CodeAnalysis;
using SQLite;

namespace Amazon.CloudDrive.Database.CloudDrive;

[ExcludeFromCodeCoverage]
[Table("node_covers")]
public class NodeCoverRecord
{
    [PrimaryKey][Column("composite_id")]    public string Id          { get => NodeId + CoverNodeId; set { } }
    [Column("node_id")]       public string NodeId             { get; set; }
    [Column("cover_node_id")] public string CoverNodeId        { get; set; }
    [Column("owner_id")][CanBeNull] public string OwnerId      { get; set; }
}
