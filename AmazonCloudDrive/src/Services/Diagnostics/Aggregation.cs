using System;
using System.Buffers;
using NullGuard;

#nullable enable

namespace Amazon.CloudDrive.Services.Diagnostics
{
    /// <summary>
    /// Keeps a running count, sum, average and peak of readings that pass the value check.
    /// </summary>
    public sealed class Aggregation
    {
        private readonly Func<IDiagnostics, float?> _valueFactory;

        public Aggregation(Func<IDiagnostics, float?> valueFactory, 
            HealthMetrics.Performance averageEventName,
            HealthMetrics.Performance maxEventName)
        {
            _valueFactory = valueFactory;
            AverageEventName = averageEventName;
            MaxEventName = maxEventName;
        }

        /// <summary>
        /// Gets the number of observations.
        /// </summary>
        public float Count { get; private set; }

        /// <summary>
        /// Gets the maximum observation.
        /// </summary>
        public float Max { get; private set; }

        /// <summary>
        /// Gets the average of observations.
        /// </summary>
        public float Average { get; private set; }

        /// <summary>
        /// Gets the sum of observatoins.
        /// </summary>
        public float Sum { get; private set; }

        /// <summary>
        /// Gets the <see cref="HealthMetrics.Performance" /> event name for the average.
        /// </summary>
        public HealthMetrics.Performance AverageEventName { get; }

        /// <summary>
        /// Gets the <see cref="HealthMetrics.Performance" /> event name for the maximum.
        /// </summary>
        public HealthMetrics.Performance MaxEventName { get; }

        public bool CanRecord(IDiagnostics diagnostics)
        {
            return TryGetValue(diagnostics, out _);
        }

        public void Record(IDiagnostics diagnostics)
        {
            if (TryGetValue(diagnostics, out var value))
            {
                // increment here so record always happens successfully
                Count++;
                // Max starts at 0, and negative readings are rejected, so 0 is a safe start.
                Max = Math.Max(Max, value);
                // Sum still holds the old total here: with readings 2 and 4, the second step gives
                // (2 + 4) / 2 = 3, then Sum becomes 6.
                Average = (Sum + value) / Count;
                Sum += value;
            }
        }

        public void Reset()
        {
            // Everything goes back to 0, so a Reset aggregation reads the same as a new one.
            Average = Sum = Max = Count = 0;
        }

        /// <summary>
        /// A null reading, a negative reading or a factory that throws all count as no value, so
        /// Record skips them without throwing.
        /// </summary>
        private bool TryGetValue(IDiagnostics diagnostics, out float value)
        {
            try
            {
                var returnedValue = _valueFactory(diagnostics);
                if(returnedValue.HasValue)
                {
                    value = returnedValue.Value;
                    // Zero is accepted; only values below zero are rejected.
                    return value >= 0;
                }
            }
            catch(Exception)
            {
            }

            value = 0;
            return false;
        }
    }
    
    public sealed class AggregationBuilder
    {
        /// <summary>
        /// Divisor for bytes to megabytes: 2,097,152 bytes becomes 2.
        /// </summary>
        private const float BytesToMegaBytesDenominator = 1024f * 1024f; // 1,048,576

        private readonly Func<IDiagnostics, float?> _valueFactory;

        private AggregationBuilder(Func<IDiagnostics, float?> valueFactory)
        {
            _valueFactory = valueFactory;
        }

        /// <summary>
        /// Gets an <see cref="AggregationBuilder" /> that will extract the value with the provided
        /// function.
        /// </summary>
        /// <param name="valueFactory"></param>
        /// <returns>The <see cref="AggregationBuilder" />.</returns>
        public static AggregationBuilder OfValue(Func<IDiagnostics, float?> valueFactory)
        {
            return new AggregationBuilder(valueFactory) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Services.Diagnostics.AggregationBuilder Amazon.CloudDrive.Services.Diagnostics.AggregationBuilder::OfValue(System.Func`2<Amazon.CloudDrive.Services.Diagnostics.IDiagnostics,System.Nullable`1<System.Single>>)' is null.");
        }

        /// <summary>
        /// Gets an <see cref="AggregationBuilder" /> that will extract the value with the provided
        /// function and convert it from bytes to megabytes.
        /// </summary>
        /// <param name="byteCountFactory"></param>
        /// <returns>The <see cref="AggregationBuilder" />.</returns>
        public static AggregationBuilder OfMBValue(Func<IDiagnostics, float?> byteCountFactory)
        {
            return OfValue(d =>
            {
                // A null byte count stays null after division, so that reading is skipped instead
                // of recorded as 0.
                return byteCountFactory(d) / BytesToMegaBytesDenominator;
            }) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Services.Diagnostics.AggregationBuilder Amazon.CloudDrive.Services.Diagnostics.AggregationBuilder::OfMBValue(System.Func`2<Amazon.CloudDrive.Services.Diagnostics.IDiagnostics,System.Nullable`1<System.Single>>)' is null.");
        }

        /// <summary>
        /// Builds an <see cref="Aggregation" />.
        /// 
        /// If the factory function returns a <c>null</c> value or a negative number when trying to
        /// fetch an observation, the observation will not be recorded.
        /// </summary>
        /// <returns>The <see cref="Aggregation" />.</returns>
        public Aggregation ForEvents(HealthMetrics.Performance averageEventName, HealthMetrics.Performance maxEventName)
        {
            return new Aggregation(_valueFactory, averageEventName, maxEventName) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Services.Diagnostics.Aggregation Amazon.CloudDrive.Services.Diagnostics.AggregationBuilder::ForEvents(Amazon.CloudDrive.HealthMetrics/Performance,Amazon.CloudDrive.HealthMetrics/Performance)' is null.");
        }
    }
}
