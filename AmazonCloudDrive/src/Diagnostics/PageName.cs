namespace Amazon.CloudDrive.Diagnostics
{
    /// <summary>
    /// Enum indicating PageName of existing business metrics.
    /// </summary>
    public enum PageName
    {
        /// <summary>
        /// The downloads page.
        /// </summary>
        Downloads
    }
}
