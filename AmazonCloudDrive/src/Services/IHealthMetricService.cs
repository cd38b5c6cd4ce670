/*
 * Records health metrics named by enum values: plain counters, counters split by one or several
 * pivot enums, and a metric value with a dimension map. Counter calls default to a value of 1 at
 * Information level, with optional message and suffix. ShutDown takes an optional cancellation
 * token.
 */
using System.Collections.Generic;
using System.Threading;
using Serilog.Events;

namespace Amazon.CloudDrive.Services;

public interface IHealthMetricService
{
    void AddHealthMetric(System.Enum counterName,
        long counterValue = 1,
        string message = null,
        LogEventLevel level = LogEventLevel.Information,
        string suffix = null);

    void AddHealthMetricWithPivot(System.Enum counterName,
        System.Enum pivotName,
        long counterValue = 1,
        string message = null,
        LogEventLevel level = LogEventLevel.Information,
        string suffix = null);

    void AddHealthMetricWithPivots(System.Enum counterName,
        IEnumerable<System.Enum> pivotNames,
        long counterValue = 1,
        string message = null,
        LogEventLevel level = LogEventLevel.Information,
        string suffix = null);

    void AddHealthMetric(System.Enum metricName, long metricValue, IDictionary<System.Enum, object> dimensions);

    void ShutDown(CancellationToken cancellationToken = default);
}
