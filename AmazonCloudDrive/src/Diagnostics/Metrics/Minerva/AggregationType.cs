namespace Amazon.CloudDrive.Diagnostics.Metrics.Minerva
{
    /// <summary>
    /// The streaming aggregation to be used for the generated metric.
    /// </summary>
    public enum AggregationType
    {
        /// <summary>
        /// Not specified. Use this value if you're not sure what value to specify (defaults to category).
        /// </summary>
        NotSpecified = 0,

        /// <summary>
        /// No streaming aggregation will be performed.
        /// </summary>
        None = 1,

        /// <summary>
        /// The sum of values.
        /// </summary>
        Sum = 2,

        /// <summary>
        /// The average of values.
        /// </summary>
        Average = 3,
    }
}
