/*
 * Records business metrics in two ways. One takes an event name with an optional count (default
 * 1), tag, page and status. The other takes a dictionary of fields. Both default to Serilog's
 * Information level.
 */
using System.Collections.Generic;
using Amazon.CloudDrive.Diagnostics;
using Serilog.Events;

namespace Amazon.CloudDrive.Services;

public interface IBusinessMetricService
{
    void AddBusinessMetric(BusinessMetrics eventName, long eventCount = 1, string eventTag = null, string pageName = null, LogEventLevel level = LogEventLevel.Information, string status = null);

    void AddBusinessMetric(IDictionary<BusinessMetricFields, object> fields, LogEventLevel level = LogEventLevel.Information);
}
