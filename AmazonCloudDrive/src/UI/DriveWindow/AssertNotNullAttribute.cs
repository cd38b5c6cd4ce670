using System;

namespace Amazon.CloudDrive.UI.DriveWindow
{
    /// <summary>
    /// Marks a parameter that must not be null. It is a marker only: no weaver checks it, the
    /// code that needs the check calls AssertExtensions.AssertNotNull.
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class AssertNotNullAttribute : Attribute
    {
    }
}
