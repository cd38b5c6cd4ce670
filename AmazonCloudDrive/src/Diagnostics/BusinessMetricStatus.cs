namespace Amazon.CloudDrive.Diagnostics
{
    /// <summary>
    /// Represents the different states a business metric can have when recording an event.
    /// </summary>
    public enum BusinessMetricStatus
    {
        /// <summary>
        /// The first member, so a default-initialised status is None rather than Start.
        /// </summary>
        None,
        Start,
        Complete,
        Cancel,
        Error,
    }
}
