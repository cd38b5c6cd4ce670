/*
 * Row type for the pmet table. One row holds one named counter value of a metric, with its
 * timestamp, an optional message and a level name.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using SQLite;

namespace Amazon.CloudDrive.Database.Metrics;

[Table("pmet")]
[ExcludeFromCodeCoverage]
public class HealthMetricRecord
{
    [Column("timestamp")] public DateTimeOffset Timestamp { get; set; }

    [Column("metric")] public string? Metric { get; set; }
    [Column("counter")] public string? Counter { get; set; }
    [Column("value")] public long Value { get; set; }
    [Column("message")] public string? Message { get; set; }
    [Column("level")] public string? Level { get; set; }
}
