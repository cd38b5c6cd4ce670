namespace Amazon.Weblab.Client
{
    /// <summary>
    /// Enum to specify the severity of a log message.
    /// </summary>
    /// <remarks>
    /// This enum is independent of the .NET Loglevel
    /// </remarks>
    public enum AmazonWeblabLogLevel : int
    {
        /// <summary>
        /// Corresponds to Level::Error (0).
        /// </summary>
        Error = 0, // Semantically the same as .NET: LogLevel.Error
        /// <summary>
        /// Corresponds to Level::Warn (1).
        /// </summary>
        Warn = 1, // Semantically the same as .NET: LogLevel.Warning
        /// <summary>
        /// Corresponds to Level::Info (2).
        /// </summary>
        Info = 2, // Semantically the same as .NET: LogLevel.Information
        /// <summary>
        /// Corresponds to Level::Debug (3).
        /// </summary>
        Debug = 3, // Semantically the same as .NET: LogLevel.Debug
        /// <summary>
        /// Corresponds to Level::Trace (4).
        /// </summary>
        Trace = 4, // Semantically the same as .NET: LogLevel.Trace

        // No "Critical" or "None" as this library does not currently map the corresponding .NET concepts in any meaningful/useful way
    }
}
