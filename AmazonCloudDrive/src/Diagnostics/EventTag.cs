namespace Amazon.CloudDrive.Diagnostics
{
    /// <summary>
    /// Enum indicating additional aggregation of existing business metrics.
    /// </summary>
    public enum EventTag
    {
        /// <summary>
        /// For tracking aggregation of dedupe non-media files that show as checked checkbox.
        /// </summary>
        NonMediaCheckbox,
    }
}
