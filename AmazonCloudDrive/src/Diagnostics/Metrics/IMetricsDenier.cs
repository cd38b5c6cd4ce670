using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;

namespace Amazon.CloudDrive.Diagnostics.Metrics
{
    /// <summary>
    /// Interface for verifying if some metric may be denied.
    /// </summary>
    public interface IMetricsDenier
    {
        /// <summary>
        /// Check if supplied metric may be denied.
        /// </summary>
        /// <param name="metadata">Metadata of required metric.</param>
        /// <returns>Umbrella status, if metric is denied or not.</returns>
        bool IsMetricDenied(IMetricMetadata metadata);
    }
}
