using System;
using Amazon.CloudDrive.Infrastructure;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// Says in which app modes, and how often, a startup task or worker runs
    /// (read by StartupExtensions and AppModeHandler).
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class RunContextAttribute : Attribute
    {
        public AppMode Mode { get; set; } = AppMode.All;

        public RunFrequency Frequency { get; set; } = RunFrequency.FirstTime;
    }
}
