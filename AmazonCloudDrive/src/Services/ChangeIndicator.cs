using System;
using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    ///     Flags that indicate which aspects of a file-system object have changed.
    /// </summary>
    [Flags]
    public enum ChangeIndicator
    {
        /// <summary>
        /// Each flag is also recorded as a metric dimension.
        /// </summary>
        [Dimension(MetricType.Long)]
        None = 0,
        [Dimension(MetricType.Long)]
        Size = 1 << 0,
        [Dimension(MetricType.Long)]
        ModifiedDate = 1 << 1,
        [Dimension(MetricType.Long)]
        DeviceNumber = 1 << 2,
        [Dimension(MetricType.Long)]
        FileNumber = 1 << 3,
        /// <summary>
        /// Combines DeviceNumber and FileNumber (4 | 8 = 12), so either part marks the file
        /// identity as changed.
        /// </summary>
        [Dimension(MetricType.Long)]
        SystemFileIdentifier = DeviceNumber | FileNumber
    }
}
