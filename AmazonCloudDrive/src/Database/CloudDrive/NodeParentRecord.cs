/*
 * Row of node_parents linking a node to one parent, indexed on both ids. The key joins the two
 * ids, so a and b give ab, and any loaded key is ignored.
 */
using System.Diagnostics.CodeAnalysis;
using SQLite;

namespace Amazon.CloudDrive.Database.CloudDrive;

[ExcludeFromCodeCoverage]
[Table("node_parents")]
public class NodeParentRecord
{
    [PrimaryKey][Column("composite_id")] public string Id { get => NodeId + ParentNodeId; set { } }

    [Indexed(Name = "node_parents_node_id")]
    [Column("node_id")]
    public string NodeId { get; set; }

    [Indexed(Name = "node_parents_node_parent_id")]
    [Column("node_parent_id")]
    public string ParentNodeId { get; set; }
}
