/*
 * Row of node_video whose only column is the node id, which is left out of JSON.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using SQLite;
namespace Amazon.CloudDrive.Database.CloudDrive;

[ExcludeFromCodeCoverage]
[Table("node_video")]
public class NodeVideoRecord
{
    [PrimaryKey][Column("node_id")][JsonIgnore]
    public string NodeId { get; set; }
}
