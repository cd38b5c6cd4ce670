using System;

namespace Amazon.CloudDrive.UI.DriveWindow
{
    /// <summary>
    /// Marks a parameter that is left out of the not-null assertions (it may be null).
    /// </summary>
    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class NoAssertAttribute : Attribute
    {
    }
}
