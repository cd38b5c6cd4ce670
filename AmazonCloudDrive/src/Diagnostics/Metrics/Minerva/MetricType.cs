namespace Amazon.CloudDrive.Diagnostics.Metrics.Minerva
{
    /// <summary>
    /// The type of a Minerva metric.
    /// </summary>
    public enum MetricType
    {
        /// <summary>
        /// A long value.
        /// </summary>
        Long,

        /// <summary>
        /// A double value.
        /// </summary>
        Double,

        /// <summary>
        /// A string value.
        /// </summary>
        String,

        /// <summary>
        /// A boolean value.
        /// </summary>
        Boolean,

        /// <summary>
        /// A timestamp value.
        /// </summary>
        Timestamp,
    }
}
