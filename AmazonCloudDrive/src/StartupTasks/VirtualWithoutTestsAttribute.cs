using System;

namespace Amazon.CloudDrive.StartupTasks
{
    /// <summary>
    /// Marks a member made virtual only so that tests can replace it; it has no effect at run time.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Property, Inherited = false)]
    public sealed class VirtualWithoutTestsAttribute : Attribute
    {
    }
}
