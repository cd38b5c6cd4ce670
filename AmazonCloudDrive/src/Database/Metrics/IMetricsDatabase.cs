/*
 * Stores health metrics as named counters, with an optional message and a Serilog level defaulting
 * to Information, and business metrics as field-to-value maps. Both kinds can be read back in
 * full.
 */
using System.Collections.Generic;

using Amazon.CloudDrive.Diagnostics;

using Serilog.Events;

namespace Amazon.CloudDrive.Database.Metrics;

public interface IMetricsDatabase
{
    IReadOnlyCollection<HealthMetricRecord> GetAllHealthMetrics();

    IReadOnlyCollection<BusinessMetricRecord> GetAllBusinessMetrics();

    void AddHealthMetric( string name, IDictionary<string, long> counters, string? message = null, LogEventLevel level = LogEventLevel.Information );

    void AddBusinessMetric( IDictionary<BusinessMetricFields, object> fields );
}
