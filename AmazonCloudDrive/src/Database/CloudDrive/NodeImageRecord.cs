/*
 * Row of node_image holding a node's optional height and width; NodeId is the primary key but is
 * left out of JSON.
 */
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using SQLite;

namespace Amazon.CloudDrive.Database.CloudDrive;

[ExcludeFromCodeCoverage]
[Table("node_image")]
public class NodeImageRecord
{
    [PrimaryKey][Column("node_id")][JsonIgnore] public string NodeId { get; set; }
    [Column("height")][JsonProperty("height")] public int? Height { get; set; }
    [Column("width")][JsonProperty("width")] public int? Width { get; set; }
}
