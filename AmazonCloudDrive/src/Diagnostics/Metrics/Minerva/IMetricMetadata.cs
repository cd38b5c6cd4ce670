using System;
using System.Collections.Generic;
using Amazon.Minerva.Api;

namespace Amazon.CloudDrive.Diagnostics.Metrics.Minerva
{
    /// <summary>
    /// The metric's metadata that will eventually turn into a Minerva metric.
    /// </summary>
    public interface IMetricMetadata
    {
        /// <summary>
        /// The enum value that serves as a unique key.
        /// </summary>
        Enum Key { get; }

        /// <summary>
        /// The camel-case name, eg. "fileName", "contentMd5", "startTimeInMs".
        /// </summary>
        string Name { get; }

        /// <summary>
        /// Flag indicating whether the metric is a dimension or a value
        /// </summary>
        bool IsDimension { get; }

        /// <summary>
        /// The type of metric.
        /// </summary>
        MetricType Type { get; }

        /// <summary>
        /// The ID of the metric's schema. Not used for dimension types or non-critical metrics.
        /// </summary>
        string SchemaId { get; }

        /// <summary>
        /// The ID of the metric's group. Only used for dimension types when schemaId is unspecified.
        /// </summary>
        string GroupId { get; }

        /// <summary>
        /// The percentage of values to emit (100% all value, 10% approximately 10%, 1% approximately 1%).
        /// </summary>
        double SamplingRate { get; }

        /// <summary>
        /// A dictionary describing all allowed dimensions on argument.
        /// This can be used to attach dimensions to a metric.
        /// The key is the arg name used to specify dimension with SetArg().
        /// </summary>
        IDictionary<string, IMetricMetadata> AllowedDimensions { get; }

        /// <summary>
        /// The streaming aggregation to be used for the generated metric.
        /// </summary>
        AggregationType AggregationType { get; }

        /// <summary>
        /// The length of the streaming aggregation window.
        /// </summary>
        long AggregationSeconds { get; }

        /// <summary>
        /// A comma deliminated list of allowed values, if the type of the metric is string.
        /// </summary>
        string[] AllowedValues { get; }

        /// <summary>
        /// An array of predefined keys to add as dimensions.
        /// </summary>
        Predefined[] PredefinedKeys { get; }
    }
}
