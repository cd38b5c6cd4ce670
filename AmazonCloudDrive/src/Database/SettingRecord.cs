/*
 * One setting per row of the settings table. Name is the primary key, so each name appears at most
 * once.
 */
using System.Diagnostics.CodeAnalysis;
using SQLite;

namespace Amazon.CloudDrive.Database;

[Table("settings")]
[ExcludeFromCodeCoverage]
public class SettingRecord
{
    [PrimaryKey]
    [Column("name")]
    public string? Name { get; set; }

    [Column("type")]
    public string? Type { get; set; }

    [Column("value")]
    public string? Value { get; set; }
}
