using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Amazon.Weblab.Client
{
    /// <summary>
    /// Event arguments for log message events.
    /// </summary>
    public sealed class WeblabLogEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the log level of the message.
        /// </summary>
        public required AmazonWeblabLogLevel Level { get; init; }

        /// <summary>
        /// Gets or sets the log message content.
        /// </summary>
        public required string Message { get; init; }

        /// <summary>
        /// Gets or sets the timestamp when the log message was generated.
        /// </summary>
        public DateTime Timestamp { get; init; } = DateTime.UtcNow;
    }

    /// <summary>
    /// Event arguments for metric events.
    /// </summary>
    public sealed class WeblabMetricEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the type of metric being reported.
        /// </summary>
        public required string MetricType { get; init; }

        /// <summary>
        /// Gets or sets the metric value.
        /// </summary>
        public required long Value { get; init; }

        /// <summary>
        /// Gets or sets the metric dimensions as key-value pairs.
        /// </summary>
        public required ReadOnlyDictionary<string, string> Dimensions { get; init; }

        /// <summary>
        /// Gets or sets the timestamp when the metric was recorded.
        /// </summary>
        public DateTime Timestamp { get; init; } = DateTime.UtcNow;
    }

    /// <summary>
    /// Event arguments for network request events.
    /// </summary>
    public sealed class WeblabNetworkRequestEventArgs : EventArgs
    {
        /// <summary>
        /// Gets or sets the URL to make the request to.
        /// </summary>
        public required string Url { get; init; }

        /// <summary>
        /// Gets or sets the file path to save the response or content to.
        /// </summary>
        public required string FilePath { get; init; }

        /// <summary>
        /// Gets or sets the HTTP headers to include in the request.
        /// </summary>
        public required IReadOnlyDictionary<string, string> Headers { get; init; }

        /// <summary>
        /// Gets or sets the native network context handle for completing the request.
        /// </summary>
        public IntPtr NetworkContext { get; init; }
    }
}
