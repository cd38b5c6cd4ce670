namespace Amazon.CloudDrive.Diagnostics.Metrics
{
    /// <summary>
    /// Interface for recording metrics.
    /// </summary>
    /// <typeparam name="T">The type of keys to record metrics with.</typeparam>
    public interface IAggregator<T>
    {
        /// <summary>
        /// Records a metric of the given value under a specified name.
        /// </summary>
        /// <param name="name">The key of the metric.</param>
        /// <param name="value">The value.</param>
        void Record(T name, long value);

        /// <summary>
        /// Flush metric events.
        /// </summary>
        void Flush();
    }
}
