/*
 * Records health metrics with the Minerva client after finding or creating each metric's metadata.
 * Every AddHealthMetric overload funnels into the dictionary-based one. That overload drops
 * metrics that are unknown, denied or sampled out, sends long metrics that have an aggregation
 * type to the aggregator, and records all others at once. When a window closes, the aggregator
 * raises an event, and the handler records that window's sum or rounded average. ShutDown disposes
 * the aggregator, then uploads and stops the Minerva client; if that fails, it deletes the local
 * log folder.
 */
using System.IO;
using System.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Amazon.CloudDrive.Diagnostics.Metrics;
using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;
using Amazon.CloudDrive.Services.Metrics;
using Amazon.Minerva.Api;
using Newtonsoft.Json;
using Serilog;
using Serilog.Events;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// A class with help methods for Add health metrics to Minerva solution
    /// </summary>
    public class MinervaHealthMetricService : IHealthMetricService
    {
        private readonly IAmazonMinerva _amazonMinerva;
        private readonly IMetadataConverter _metadataConverter;
        private readonly IMetadataProvider _metadataProvider;
        /// <summary>
        /// Aggregates long values per metric name and dimension set; it is built by the constructor
        /// and disposed in ShutDown.
        /// </summary>
        private readonly IMetricAggregator<MinervaAggregationKey, long> _longAggregator;
        private readonly ILogger _logger;
        private readonly IAppSettings _appSettings;
        private readonly IMetricsDenier _metricsDenier;
        /// <summary>
        /// Random source used only by FilterMetric for client-side sampling.
        /// </summary>
        private readonly Random _random = new Random();

        /// <summary>
        /// The aggregator is made here with this service's aggregation windows, and is owned (and
        /// disposed on ShutDown) by this service.
        /// </summary>
        public MinervaHealthMetricService(IAmazonMinerva amazonMinerva, IMetadataConverter metadataConverter, IMetadataProvider metadataProvider,
            Func<Func<Enum, TimeSpan>, MinervaMetricAggregator> aggregatorFactory, ILogger logger, IAppSettings appSettings, IMetricsDenier metricsDenier)
        {
            _amazonMinerva = amazonMinerva ?? throw new ArgumentNullException(nameof(amazonMinerva));
            _metadataConverter = metadataConverter ?? throw new ArgumentNullException(nameof(metadataConverter));
            _metadataProvider = metadataProvider ?? throw new ArgumentNullException(nameof(metadataProvider));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _metricsDenier = metricsDenier ?? throw new ArgumentNullException(nameof(metricsDenier));
            // The factory receives AggregationTimeSelector so the aggregator can ask this service
            // for each metric's window length. The completion event is subscribed straight after,
            // so windows that close later reach LongAggregatorOnAggregationComplete.
            _longAggregator = aggregatorFactory(AggregationTimeSelector);
            _longAggregator.AggregationComplete += LongAggregatorOnAggregationComplete;
        }

        /// <summary>
        /// Gets or sets sampling rate on client.
        /// </summary>
        public bool ClientSideSampling { get; set; }

        /// <summary>
        /// Add a health count/gauge metric.
        /// </summary>
        /// <param name="counterName"> Counter name from HealthMetrics.cs </param>
        /// <param name="counterValue"> The counter value </param>
        /// <param name="message"> This means nothing </param>
        /// <param name="level"> This means nothing </param>
        /// <param name="suffix"> This means nothing </param>
        public void AddHealthMetric(Enum counterName, long counterValue = 1, string? message = null, LogEventLevel level = LogEventLevel.Information, string? suffix = null)
        {
            if (counterName == null) throw new ArgumentNullException(nameof(counterName));

            // message, level and suffix are not used; the metric goes out with no dimensions.
            AddHealthMetric(counterName, counterValue, new Dictionary<Enum, object>());
        }

        /// <summary>
        /// Add a health count/gauge metric with an associated pivot.
        /// </summary>
        /// <param name="counterName"> Counter name from HealthMetrics.cs </param>
        /// <param name="pivotName"> Pivot name from HealthMetrics.cs </param>
        /// <param name="counterValue"> The counter value. </param>
        /// <param name="message"> This means nothing </param>
        /// <param name="level"> This means nothing </param>
        /// <param name="suffix"> This means nothing </param>
        /// <exception cref="ArgumentNullException"></exception>
        public void AddHealthMetricWithPivot(Enum counterName, Enum pivotName, long counterValue = 1, string? message = null, LogEventLevel level = LogEventLevel.Information, string? suffix = null)
        {
            if (counterName == null) throw new ArgumentNullException(nameof(counterName));
            if (pivotName == null) throw new ArgumentNullException(nameof(pivotName));

            // The pivot enum is both the key and, as its name string, the value. AddDimensions
            // later checks that string against the dimension's allowed values.
            var dimensions = new Dictionary<Enum, object> { { pivotName, pivotName.ToString() } };
            AddHealthMetric(counterName, counterValue, dimensions);
        }

        /// <summary>
        /// Add a health count/gauge metric with associated pivots.
        /// </summary>
        /// <param name="counterName"> Counter name from HealthMetrics.cs </param>
        /// <param name="pivotNames"> Pivot names from HealthMetrics.cs </param>
        /// <param name="counterValue"> The counter value. </param>
        /// <param name="message"> This means nothing </param>
        /// <param name="level"> This means nothing </param>
        /// <param name="suffix"> This means nothing </param>
        public void AddHealthMetricWithPivots(Enum counterName, IEnumerable<Enum> pivotNames, long counterValue = 1, string? message = null, LogEventLevel level = LogEventLevel.Information, string? suffix = null)
        {
            if (counterName == null) throw new ArgumentNullException(nameof(counterName));
            if (pivotNames == null) throw new ArgumentNullException(nameof(pivotNames));

            // ToDictionary throws on a repeated pivot, so each pivot may appear only once.
            var dimensions = pivotNames.ToDictionary(pivot => pivot, pivot => (object)pivot.ToString());

            AddHealthMetric(counterName, counterValue, dimensions);
        }

        /// <summary>
        /// Add a health count/gauge metric.
        /// </summary>
        /// <param name="metricName"> The metric name </param>
        /// <param name="metricValue"> The metric value </param>
        /// <param name="dimensions"> The dimensions for the metric </param>
        /// <exception cref="ArgumentNullException"></exception>
        public void AddHealthMetric(Enum metricName, long metricValue, IDictionary<Enum, object> dimensions)
        {
            if (metricName == null) throw new ArgumentNullException(nameof(metricName));
            if (dimensions == null) throw new ArgumentNullException(nameof(dimensions));

            // Null means the metadata could not be found or created, or the lookup threw and was
            // logged.
            var metadata = TryGetOrRegisterMetadata(metricName);
            if (metadata is null)
            {
                var metricKeyName = MetadataConverter.GetDefaultMetricName(metricName);
                _logger.Error("Metric metadata does not exist for {0}", metricKeyName); 
                return;
            }

            // The deny list is consulted only when the setting enables it.
            if (_appSettings.DenyMetricsEnabled && _metricsDenier.IsMetricDenied(metadata)) return;

            // Sampling happens before aggregation, so a sampled-out value never reaches the
            // aggregated sum or count.
            if (ClientSideSampling && FilterMetric(metadata.SamplingRate)) return;

            // Aggregation applies only when the setting is on and the metadata names a real
            // aggregation type (not None or NotSpecified).
            if (_appSettings.AggregatedMetricsEnabled && IsAggregatedMetric(metadata))
            {
                if (metadata.Type == MetricType.Long)
                {
                    // The metric name plus its dimensions form the aggregation key, and values
                    // accumulate until that key's window ends.
                    _longAggregator.AddMetric(metricName, dimensions, metricValue);
                }
                else
                {
                    // Double metrics with an aggregation type are dropped here and never reach
                    // CreateAndRecordMetric.
                    _logger.Warning("Tried to record a double aggregated metric, which is not supported. Ignoring {}", metricName);
                }
            }
            else
            {
                // A Dictionary already implements the read-only interface and is passed through as
                // is. Other IDictionary implementations are copied into an immutable dictionary.
                var readOnlyDictionary = dimensions as IReadOnlyDictionary<Enum, object> ?? dimensions.ToImmutableDictionary();
                CreateAndRecordMetric(metadata, metricValue, readOnlyDictionary);
            }
        }

        /// <summary>
        /// Shuts down the metric service and all aggregators it may use.
        /// </summary>
        /// <param name="cancellationToken">Token to cancel the shutdown operation</param>
        public void ShutDown(CancellationToken cancellationToken = default)
        {
            _logger.Information("Shutdown metric service");
            // The aggregator is disposed before the client is uploaded and shut down.
            _longAggregator.Dispose();
            SafeShutdownMinervaClient(cancellationToken);
        }

        private bool IsAggregatedMetric(IMetricMetadata metadata)
        {
            // Both None and NotSpecified mean the metric is recorded directly rather than
            // aggregated.
            return metadata.AggregationType != AggregationType.None && metadata.AggregationType != AggregationType.NotSpecified;
        }

        private void LongAggregatorOnAggregationComplete(object sender, AggregationCompleteEventArgs<MinervaAggregationKey, long> eventArgs)
        {
            Enum metricKey = eventArgs.Key.MetricName;
            // The event carries only the key, sum and count, so the aggregation type is read again
            // from the metadata.
            var metadata = TryGetOrRegisterMetadata(metricKey);
            if (metadata == null) return;
            switch (metadata.AggregationType)
            {
                case AggregationType.None:
                    break;
                case AggregationType.Sum:
                    CreateAndRecordMetric(metadata, eventArgs.Sum, eventArgs.Key.Dimensions);
                    break;
                case AggregationType.Average:
                    if (eventArgs.Count == 0)
                    {
                        _logger.Warning("Cannot calculate average for aggregated metric with zero count.");
                        break;
                    }

                    // decimal avoids float error, and Math.Round uses round-half-to-even. For
                    // example, sum 10 over count 4 gives 2.5, which rounds to 2; sum 14 over count
                    // 4 gives 3.5, which rounds to 4.
                    var avg = (long)Math.Round(decimal.Divide(eventArgs.Sum, eventArgs.Count));
                    CreateAndRecordMetric(metadata, avg, eventArgs.Key.Dimensions);
                    break;
                case AggregationType.NotSpecified:
                    break;
            }
        }

        /// <summary>
        /// The aggregator calls this to get the window length for a metric key.
        /// </summary>
        private TimeSpan AggregationTimeSelector(Enum metricKey)
        {
            var metadata = TryGetOrRegisterMetadata(metricKey);
            if (metadata == null)
            {
                _logger.Warning("Trying to fetch metadata for non-configured aggregated metric {}.", metricKey);

                // Breaks into an attached debugger so missing metadata is noticed during
                // development; it has no effect otherwise.
                if(Debugger.IsAttached) Debugger.Break();

                //Fallback for situations when metadata is missing. 5 minutes should be enough to pick up on issues in production.
                return TimeSpan.FromMinutes(5);
            }
            // For example, AggregationSeconds of 300 gives a five-minute window.
            return TimeSpan.FromSeconds(metadata.AggregationSeconds);
        }

        private void SafeShutdownMinervaClient(CancellationToken cancellationToken)
        {
            try
            {
                // The cancellation token is passed through to the client's upload and shutdown.
                _amazonMinerva.ShutdownWithUpload(cancellationToken);
            }
            catch (Exception)
            {
                // Attempt to delete local DB files if we fail to upload.
                try
                {
                    // Any failure of the upload deletes the whole local Minerva log folder
                    // recursively. Errors from the delete are swallowed, so this method does not
                    // throw.
                    Directory.Delete(Constants.MinervaLogsPath, true);
                }
                catch (Exception)
                {
                    // do nothing.
                }
            }
        }

        private IMetricMetadata? TryGetOrRegisterMetadata(Enum counterName)
        {
            try
            {
                // The bool result is ignored; a null out value is treated as not found.
                _metadataProvider.TryGetMetadata(counterName, out var metadata);
                if (metadata != null)
                {
                    return metadata;
                }

                // The metric is not registered yet, so metadata is built from the enum. A null
                // result means the metric cannot be described, and the caller logs it or drops it.
                metadata = _metadataConverter.CreateMetadataFor(counterName);

                if (metadata == null)
                {
                    return null;
                }

                // Registering means later calls for the same enum find the metadata in the
                // provider.
                _metadataProvider.RegisterMetric(metadata);
                return metadata;
            }
            catch (Exception ex)
            {
                // The exception is logged and written to the crash log, and null is returned, so
                // callers treat it like missing metadata.
                _logger.Error($"[TryGetOrRegisterMetadata] Exception: {counterName} - {ex.Message}");
                App.WriteCrashLog(HealthMetrics.Crash.Background, ex, "MinervaTryGetOrRegisterMetadata");
            }
            return null;
        }

        private void CreateAndRecordMetric(IMetricMetadata metadata, long metricValue, IReadOnlyDictionary<Enum, object> dimensions)
        {
            try
            {
                // The event gets the value under the metric's own name, then the allowed
                // dimensions, then the predefined keys.
                var metricEvent = new MetricEvent(metadata.GroupId, metadata.SchemaId);
                metricEvent.AddLong(metadata.Name, metricValue);
                var dimensionList = AddDimensions(metricEvent, metadata, dimensions);
                AddPredefinedDimensions(metricEvent, metadata);
                _logger.Debug($"Metric: {metadata.Name} [{metadata.GroupId}, {metadata.SchemaId}] [{metricValue}] [{string.Join(",", dimensionList)}]");
                _amazonMinerva.Record(metricEvent);
            }
            catch (Exception ex)
            {
                // Any exception, including a dimension rejected by AddDimensions, drops the whole
                // event, which is logged instead of recorded.
                _logger.Error($"[CreateAndRecordMetric] Exception: {metadata.Name} - {ex.Message}");
                App.WriteCrashLog(HealthMetrics.Crash.Background, ex, "MinervaCreateAndRecordMetric");
            }
        }

        /// <summary>
        /// Compares the dimension's declared type with the type implied by the runtime value; value
        /// is used only in the message.
        /// </summary>
        private static void ValidateType(IMetricMetadata metadata, MetricType metadataType, object value)
        {
            if (metadata.Type != metadataType)
            {
                throw new ArgumentException($"Metric {metadata.Name} has incorrect counter value type {value.GetType()} instead of {metadata.Type}");
            }
        }

        private List<string> AddDimensions(
            MetricEvent metricEvent,
            IMetricMetadata metadata,
            IReadOnlyDictionary<Enum, object> dimensions)
        {
            var dimensionList = new List<string>();
            foreach (var dimensionKeyValuePair in dimensions)
            {
                // Looks for metadata on the enum value first, then falls back to its enum type.
                var dimensionMetadata = MetadataConverter.GetDimensionMetadata(dimensionKeyValuePair.Key)
                    ?? MetadataConverter.GetDimensionMetadata(dimensionKeyValuePair.Key.GetType());
                // Keys with no dimension metadata, or metadata not marked as a dimension, are
                // skipped silently.
                if (dimensionMetadata == null || !dimensionMetadata.IsDimension) continue;
                // A dimension not allowed for this metric is skipped with a debug log rather than
                // an error.
                if (!metadata.AllowedDimensions.ContainsKey(dimensionMetadata.Name))
                {
                    _logger.Debug("[AddDimensions] Dimension: " + dimensionMetadata.Name + " is not allowed for metric metadata: " + metadata.Name);
                    continue;
                }

                // Dispatches on the boxed value's runtime type. An int, float or any other type
                // does not match these cases and throws in default, which drops the event.
                switch (dimensionKeyValuePair.Value)
                {
                    case long l:
                        ValidateType(dimensionMetadata, MetricType.Long, l);
                        metricEvent.AddLong(dimensionMetadata.Name, l);
                        break;
                    case double d:
                        ValidateType(dimensionMetadata, MetricType.Double, d);
                        metricEvent.AddDouble(dimensionMetadata.Name, d);
                        break;
                    case bool b:
                        ValidateType(dimensionMetadata, MetricType.Boolean, b);
                        metricEvent.AddBoolean(dimensionMetadata.Name, b);
                        break;
                    case DateTimeOffset d:
                        ValidateType(dimensionMetadata, MetricType.Timestamp, d);
                        metricEvent.AddTimestamp(dimensionMetadata.Name, d);
                        break;
                    case string s:
                        ValidateType(dimensionMetadata, MetricType.String, s);
                        var allowedValues = dimensionMetadata.AllowedValues;
                        if (allowedValues == null)
                        {
                            throw new ArgumentException("AllowedValues in dimension: " + dimensionMetadata.Name + " was a null for metric: " + metadata.Name);
                        }
                        // "*" in AllowedValues accepts any string; otherwise the exact value must
                        // be listed. For example, a pivot passed via AddHealthMetricWithPivot must
                        // have its enum name listed.
                        if (dimensionMetadata.AllowedValues.Contains("*") || dimensionMetadata.AllowedValues.Contains(s))
                        {
                            metricEvent.AddString(dimensionMetadata.Name, s);
                        }
                        else
                        {
                            throw new ArgumentException($"String value: '{s}' in dimension: {dimensionMetadata.Name} was not in the AllowedValues for metric: {metadata.Name}");
                        }
                        break;
                    default:
                        throw new ArgumentOutOfRangeException("[AddDimensions] dimensionMetadata value type does not exists");
                }
                // This list feeds only the debug log line in CreateAndRecordMetric.
                dimensionList.Add($"{dimensionMetadata.Name}:{dimensionKeyValuePair.Value}");
            }

            return dimensionList;
        }

        private void AddPredefinedDimensions(MetricEvent metricEvent, IMetricMetadata metadata)
        {
            foreach (var predefinedKey in metadata.PredefinedKeys)
            {
                // Each predefined key of the metadata is added to every event of that metric.
                metricEvent.AddPredefined(predefinedKey);
            }
        }

        /// <summary>
        /// Returns true to drop the metric. NextDouble is in [0, 1), so a rate of 0.25 drops values
        /// of 0.25 and above, about 75%. A rate of 1 or more keeps all metrics, and a rate of 0 or
        /// less drops all of them.
        /// </summary>
        internal bool FilterMetric(double samplingRate)
        {
            var randomValue = _random.NextDouble();

            if (randomValue >= samplingRate) return true;
            return false;
        }
    }
}
