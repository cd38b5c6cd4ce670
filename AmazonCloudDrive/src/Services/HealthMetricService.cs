/*
 * Guards a wrapped IHealthMetricService. Each method checks its required enum and collection
 * arguments for null and then passes every argument unchanged to the inner service, so a missing
 * name fails with ArgumentNullException before the inner service is called. Message, suffix, level
 * and counter values are never checked. ShutDown forwards its cancellation token without any
 * check.
 */
using System;
using System.Collections.Generic;
using JetBrains.Annotations;
using Amazon.CloudDrive.Infrastructure;
using Serilog.Events;

namespace Amazon.CloudDrive.Services
{
    [UsedImplicitly]
    public class HealthMetricService : IHealthMetricService
    {
        /// <summary>
        /// This is the only state. The service adds no buffering or filtering of its own, so
        /// ordering and threading follow the inner service.
        /// </summary>
        private readonly IHealthMetricService _minervaMetricService;

        public HealthMetricService(IHealthMetricService minervaMetricService)
        {
            _minervaMetricService = minervaMetricService ?? throw new ArgumentNullException(nameof(minervaMetricService));
        }

        public void AddHealthMetric(Enum counterName, long counterValue = 1, string? message = null, LogEventLevel level = LogEventLevel.Information, string? suffix = null)
        {
            if (counterName == null) throw new ArgumentNullException(nameof(counterName));

            _minervaMetricService.AddHealthMetric(counterName, counterValue, message, level, suffix);
        }

        public void AddHealthMetricWithPivot(Enum counterName, Enum pivotName, long counterValue = 1, string? message = null, LogEventLevel level = LogEventLevel.Information, string? suffix = null)
        {
            if (counterName == null) throw new ArgumentNullException(nameof(counterName));
            if (pivotName == null) throw new ArgumentNullException(nameof(pivotName));

            _minervaMetricService.AddHealthMetricWithPivot(counterName, pivotName, counterValue, message, level, suffix);
        }

        /// <summary>
        /// The pivot collection is checked only for null. An empty sequence, or null entries inside
        /// it, pass through to the inner service.
        /// </summary>
        public void AddHealthMetricWithPivots(Enum counterName, IEnumerable<Enum> pivotNames, long counterValue = 1, string? message = null, LogEventLevel level = LogEventLevel.Information, string? suffix = null)
        {
            if (counterName == null) throw new ArgumentNullException(nameof(counterName));
            if (pivotNames == null) throw new ArgumentNullException(nameof(pivotNames));

            _minervaMetricService.AddHealthMetricWithPivots(counterName, pivotNames, counterValue, message, level, suffix);
        }

        /// <summary>
        /// Unlike the other overloads, the value and dimensions have no defaults, and no level,
        /// message or suffix is passed.
        /// </summary>
        public void AddHealthMetric(Enum metricName, long metricValue, IDictionary<Enum, object> dimensions)
        {
            if (metricName == null) throw new ArgumentNullException(nameof(metricName));
            if (dimensions == null) throw new ArgumentNullException(nameof(dimensions));

            _minervaMetricService.AddHealthMetric(metricName, metricValue, dimensions);
        }

        public void ShutDown(System.Threading.CancellationToken cancellationToken = default)
        {
            _minervaMetricService.ShutDown(cancellationToken);
        }
    }
}
