using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// Enumeration of modes the app may be in.
    /// </summary>
    [Flags]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum AppMode
    {
        /// <summary>
        /// Neither sync or backup.
        /// </summary>
        None = 0,

        /// <summary>
        /// In sync app mode.
        /// </summary>
        Sync = 1,

        /// <summary>
        /// In backup App mode.
        /// </summary>
        Backup = 2,

        /// <summary>
        /// All modes.
        /// </summary>
        All = Sync | Backup
    }
}
