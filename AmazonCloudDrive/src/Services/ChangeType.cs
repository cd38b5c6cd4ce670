using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    ///     Enumerates all of the types of changes that could occur.
    /// </summary>
    [Dimension(MetricType.String)]
    public enum ChangeType
    {
        /// <summary>
        /// Values are explicit; Unknown stays at 99, away from the sequential values.
        /// </summary>
        None = 0,
        Create = 1,
        Modify = 2,
        Rename = 3,
        Move = 4,
        Delete = 5,
        Conflict = 6,
        NotSelected = 7,
        Ignored = 8,
        Unknown = 99
    }
}
