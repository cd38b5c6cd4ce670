/*
 * Carries the key, sum and sample count of a finished metric aggregation. It also adds a shorthand
 * that adds a metric with an empty ImmutableDictionary<Enum, object> as its middle argument.
 */
using JetBrains.Annotations;
using System;

namespace Amazon.CloudDrive.Services.Metrics
{
    public class AggregationCompleteEventArgs<TKey, TValue>
    {
        /// <summary>
        /// Key and sum must not be null, while count is stored without any check. For a value-type
        /// TKey or TValue, the null test is always false.
        /// </summary>
        public AggregationCompleteEventArgs([NotNull]TKey key, [NotNull] TValue sum, int count)
        {
            if (key == null)
            {
                throw new ArgumentNullException("key", "[NullGuard] key is null.");
            }

            if (sum == null)
            {
                throw new ArgumentNullException("sum", "[NullGuard] sum is null.");
            }

            Key = key;
            Sum = sum;
            Count = count;
        }

        [NotNull]
        public TKey Key { get; }

        [NotNull]
        public TValue Sum { get; }

        public int Count { get; }
    }

    public static class MetricAggregatorExtensions
    {
        public static void AddMetric<TKey, TValue>([NotNull] this IMetricAggregator<TKey, TValue> aggregator, [NotNull] 
            Enum metricName, [NotNull] TValue value)
        {
            if (aggregator == null)
            {
                throw new ArgumentNullException("aggregator", "[NullGuard] aggregator is null.");
            }

            if (metricName == null)
            {
                throw new ArgumentNullException("metricName", "[NullGuard] metricName is null.");
            }

            // As above, this check can only fail when TValue is a reference type or a nullable
            // type.
            if (value == null)
            {
                throw new ArgumentNullException("value", "[NullGuard] value is null.");
            }

            // Passes ImmutableDictionary.Empty rather than null, so the aggregator receives an
            // empty dictionary.
            aggregator.AddMetric(metricName, System.Collections.Immutable.ImmutableDictionary<Enum, object>.Empty,
                value);
        }
    }
}
