using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Diagnostics;

namespace Amazon.CloudDrive;

/// <summary>
/// Holds only attribute-tagged enums with no logic, so coverage tooling skips it.
/// </summary>
[ExcludeFromCodeCoverage]
public static class HealthMetricsWindowed
{
    // ReSharper disable InconsistentNaming
    // ReSharper disable UnusedMember.Global
    // ReSharper disable UnusedType.Global

    [WindowedMetric(60)]
    public enum SyncEngine
    {
        /// <summary>
        /// Counted within the 60-unit window set on the enum, not reported per occurrence.
        /// </summary>
        ParentPathNotSynced
    }

    // ReSharper restore UnusedType.Global
    // ReSharper restore UnusedMember.Global
    // ReSharper restore InconsistentNaming
}
