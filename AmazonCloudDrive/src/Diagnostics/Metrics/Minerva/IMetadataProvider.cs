using System;

namespace Amazon.CloudDrive.Diagnostics.Metrics.Minerva
{
    /// <summary>
    /// Interface of providing or registering metrics with metadata.
    /// </summary>
    public interface IMetadataProvider
    {
        /// <summary>
        /// Registers a metric with specified metadata.
        /// </summary>
        /// <param name="metadata">The metric metadata.</param>
        void RegisterMetric(IMetricMetadata metadata);

        /// <summary>
        /// Gets the metadata for specific enum value.
        /// </summary>
        /// <param name="metricEnum">The metric identifier.</param>
        /// <param name="metadata">Metadata for metric.</param>
        /// <returns>Indication, if metadata was found.</returns>
        bool TryGetMetadata(Enum metricEnum, out IMetricMetadata metadata);
    }
}
