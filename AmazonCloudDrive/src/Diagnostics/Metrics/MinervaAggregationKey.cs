/*
 * Identifies one aggregation bucket by metric name plus a dimensions dictionary, with value-based
 * equality supplied through the nested comparer rather than by overriding Equals. The constructor
 * copies the dimensions into an immutable dictionary and computes their hash once, and the
 * comparer's GetHashCode reuses that cached value.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using System.Text;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Diagnostics.Metrics
{
    /// <summary>
    /// Implement our own comparison methods for dictionaries.
    /// </summary>
    public class MinervaAggregationKey
    {
        private readonly int _dimensionsHashCode;

        public MinervaAggregationKey([NotNull] Enum metricName,
            [NotNull] IDictionary<Enum, object> dimensions)
        {
            MetricName = metricName ?? throw new ArgumentNullException(nameof(metricName));

            // The immutable copy means later changes to the caller's dictionary cannot alter this
            // key or invalidate its cached hash.
            Dimensions = dimensions?.ToImmutableDictionary() ??
                         throw new ArgumentNullException(nameof(dimensions));

            _dimensionsHashCode = DictionaryHashCode(Dimensions);
        }

        public Enum MetricName { get; }
        public IReadOnlyDictionary<Enum, object> Dimensions { get; }

        public override string ToString()
        {
            var builder = new StringBuilder();
            // Only the metric name and the dimension keys are printed, not their values: name X
            // with dimensions A and B prints "[MinervaAggregationKey] X (A,B)".
            builder.Append("[MinervaAggregationKey] ").Append(MetricName).Append(" (");

            var keys = Dimensions.Keys.ToArray();

            for (var i = 0; i < keys.Length; ++i)
            {
                if (i > 0) builder.Append(",");
                builder.Append(keys[i]);
            }

            builder.Append(")");

            return builder.ToString();
        }

        private static bool DictionariesEqual(IReadOnlyDictionary<Enum, object> left, IReadOnlyDictionary<Enum, object> right)
        {
            // Two dictionaries match when they have the same count and every left key exists on
            // the right with a value equal by Equals; matching counts make the one-way check
            // enough.
            if (left.Count != right.Count) return false;

            foreach (var (leftKey, leftValue) in left)
            {
                if (!right.TryGetValue(leftKey, out var rightValue)) return false;
                if (!leftValue.Equals(rightValue)) return false;
            }

            return true;
        }

        private static int DictionaryHashCode(IReadOnlyDictionary<Enum, object> dictionary)
        {
            unchecked
            {
                // XOR makes the result independent of enumeration order, so equal dictionaries
                // hash alike; one entry with key hash 1 and value hash 2 gives 419 ^ (1 * 83 + 2)
                // = 419 ^ 85 = 502.
                var hash = 419;

                foreach (var (key, value) in dictionary)
                {
                    hash ^= key.GetHashCode() * 83 + value.GetHashCode();
                }

                return hash;
            }
        }

        /// <summary>
        /// Comparer that only compares MetricName and Dimensions.
        /// </summary>
        public sealed class MinervaAggregationKeyComparer : IEqualityComparer<MinervaAggregationKey>
        {
            public bool Equals(MinervaAggregationKey x, MinervaAggregationKey y)
            {
                if (x == null) throw new ArgumentNullException(nameof(x));
                if (y == null) throw new ArgumentNullException(nameof(y));

                if (ReferenceEquals(x, y)) return true;
                if (ReferenceEquals(x, null)) return false;
                if (ReferenceEquals(y, null)) return false;
                if (x.GetType() != y.GetType()) return false;

                return Equals(x.MetricName, y.MetricName) && DictionariesEqual(x.Dimensions, y.Dimensions);
            }

            public int GetHashCode(MinervaAggregationKey obj)
            {
                if (obj == null) throw new ArgumentNullException(nameof(obj));

                unchecked
                {
                    // Combines the metric name's hash with the cached dimensions hash, so keys
                    // that are equal under Equals above also hash alike.
                    return (obj.MetricName.GetHashCode() * 397) ^ obj._dimensionsHashCode;
                }
            }
        }

        public static IEqualityComparer<MinervaAggregationKey> Comparer { get; } = new MinervaAggregationKeyComparer();
    }
}
