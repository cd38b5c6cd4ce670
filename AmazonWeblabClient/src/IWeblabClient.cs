using System;
using System.Threading.Tasks;

namespace Amazon.Weblab.Client
{
    /// <summary>
    /// Configuration for a Weblab client including deployment settings and logging configuration.
    /// </summary>
    public sealed class WeblabClientConfiguration
    {
        /// <summary>
        /// Gets or sets the Weblab deployment domain.
        /// </summary>
        public required AmazonWeblabDomain Domain { get; init; }

        /// <summary>
        /// Gets or sets the application ID registered by Weblab.
        /// </summary>
        public required string AppId { get; init; }

        /// <summary>
        /// Gets or sets the application version.
        /// </summary>
        public required string AppVersion { get; init; }

        /// <summary>
        /// Gets or sets the application's host operating system.
        /// </summary>
        public required string OperatingSystem { get; init; }

        /// <summary>
        /// Gets or sets the application's host operating system's version.
        /// </summary>
        public required string OperatingSystemVersion { get; init; }

        /// <summary>
        /// Gets or sets the writeable working directory for experiment data storage.
        /// </summary>
        public required string WorkingDirectory { get; init; }

        /// <summary>
        /// Gets or sets the log level for filtering log messages.
        /// </summary>
        public AmazonWeblabLogLevel LogLevel { get; init; } = AmazonWeblabLogLevel.Warn;
    }

}
