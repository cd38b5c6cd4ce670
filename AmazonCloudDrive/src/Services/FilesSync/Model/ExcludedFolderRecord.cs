/*
 * One SQLite row per excluded folder: node_id is the primary key, so each node appears once, and
 * path carries the IX_path index.
 */
using SQLite;

namespace Amazon.CloudDrive.Services.FilesSync.Model;

[Table("excluded_folders")]
public class ExcludedFolderRecord
{
    [PrimaryKey]
    [Column("node_id")]
    public string? NodeId { get; set; }

    [Column("name")]
    public string? Name { get; set; }

    [Column("path")]
    [Indexed(Name = "IX_path")]
    public string? Path { get; set; }

    [Column("reason")]
    public ExcludedFolderReason Reason { get; set; }
}
