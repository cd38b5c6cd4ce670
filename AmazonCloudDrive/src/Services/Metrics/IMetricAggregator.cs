/*
 * Disposable aggregator that takes metric values with a metric name and a map of dimensions, and
 * reports aggregated results through AggregationComplete.
 */
using System;
using System.Collections.Generic;

namespace Amazon.CloudDrive.Services.Metrics
{
    public interface IMetricAggregator<TKey, TValue> : IDisposable
    {
        event MetricAggregateHandler<TKey, TValue> AggregationComplete;

        void AddMetric(Enum metricName, IDictionary<Enum, object> dimensions, TValue value);
    }

    /// <summary>
    /// Handler signature for that event, taking a sender and the aggregation result arguments.
    /// </summary>
    public delegate void MetricAggregateHandler<TKey, TValue>(object sender, AggregationCompleteEventArgs<TKey, TValue> eventArgs);
}
