using System;

namespace Amazon.CloudDrive.Diagnostics.Metrics.Minerva
{
    /// <summary>
    /// Interface for converting value to metadata.
    /// </summary>
    public interface IMetadataConverter
    {
        /// <summary>
        /// Gets the metadata from specified value.
        /// </summary>
        /// <param name="metricEnum">Value.</param>
        /// <returns>Metadata.</returns>
        IMetricMetadata CreateMetadataFor(Enum metricEnum);
    }
}
