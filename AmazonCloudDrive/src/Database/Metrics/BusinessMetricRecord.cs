/*
 * Row type for the cd_client_events table. Each property maps to the snake_case column in its
 * Column attribute, so the C# name can differ from the column: FileExtension is stored in
 * extension, and StartDatetimeUtc in start_time_utc. Text fields are nullable and stay null when a
 * caller never sets them. The three long fields default to 0.
 */
using System.Diagnostics.CodeAnalysis;
using SQLite;

namespace Amazon.CloudDrive.Database.Metrics;

[Table("cd_client_events")]
[ExcludeFromCodeCoverage]
public class BusinessMetricRecord
{
    [Column("event_day")] public string? EventDay { get; set; }
    [Column("start_time_utc")] public string? StartDatetimeUtc { get; set; }
    [Column("end_time_utc")] public string? EndDatetimeUtc { get; set; }
    [Column("customer_id")] public string? CustomerId { get; set; }
    [Column("session_id")] public string? SessionId { get; set; }
    [Column("client_id")] public string? ClientId { get; set; }
    [Column("client_version")] public string? ClientVersion { get; set; }
    [Column("client_tag")] public string? ClientTag { get; set; }
    [Column("page_name")] public string? PageName { get; set; }
    [Column("event_name")] public string? EventName { get; set; }
    [Column("event_tag")] public string? EventTag { get; set; }
    /// <summary>
    /// Unlike the text fields this is a non-nullable long, so a missing count is stored as 0, not
    /// null.
    /// </summary>
    [Column("event_count")] public long EventCount { get; set; }
    [Column("status")] public string? Status { get; set; }
    [Column("extension")] public string? FileExtension { get; set; }
    [Column("device_platform")] public string? DevicePlatform { get; set; }
    [Column("device_version")] public string? DeviceVersion { get; set; }
    [Column("device_model")] public string? DeviceModel { get; set; }
    [Column("device_serial_number")] public string? DeviceSerialNumber { get; set; }
    [Column("region")] public string? Region { get; set; }
    [Column("file_size_bytes")] public long FileSizeBytes { get; set; }
    [Column("file_duration")] public long FileDuration { get; set; }
}
