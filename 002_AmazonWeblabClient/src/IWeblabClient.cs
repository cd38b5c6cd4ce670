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

    /// <summary>
    /// Internal interface for the native Weblab client implementation.
    /// This interface handles the actual Weblab operations using the native Rust back-end.
    /// </summary>
    internal interface IWeblabNativeClient : IDisposable
    {
        /// <summary>
        /// Gets treatment for the specified request.
        /// </summary>
        /// <param name="request">The treatment request parameters.</param>
        /// <returns>The treatment result.</returns>
        WeblabTreatmentResult GetTreatment(WeblabTreatmentRequest request);

        /// <summary>
        /// Gets treatment with token for the specified request without triggering.
        /// </summary>
        /// <param name="request">The treatment request parameters.</param>
        /// <returns>The treatment result with token.</returns>
        WeblabTreatmentWithTokenResult GetTreatmentWithToken(WeblabTreatmentRequest request);

        /// <summary>
        /// Records a trigger for the specified treatment using a token.
        /// </summary>
        /// <param name="treatment">The treatment to record as triggered.</param>
        /// <param name="token">The token obtained from GetTreatmentWithToken.</param>
        void RecordTrigger(int treatment, WeblabToken token);

        /// <summary>
        /// Flushes the Weblab queue, completing all pending events.
        /// </summary>
        Task FlushAsync();

        /// <summary>
        /// Sets a local override for the specified experiment.
        /// </summary>
        /// <param name="experimentId">The unique identifier for the experiment.</param>
        /// <param name="treatment">The treatment identifier to override to.</param>
        void SetLocalOverride(string experimentId, int treatment);

        /// <summary>
        /// Removes a local override for the specified experiment.
        /// </summary>
        /// <param name="experimentId">The unique identifier for the experiment.</param>
        void RemoveLocalOverride(string experimentId);

        /// <summary>
        /// Checks whether a local treatment override is active for the specified experiment.
        /// </summary>
        /// <param name="experimentId">The unique identifier for the experiment to check.</param>
        /// <returns>True if a local override is active; false otherwise.</returns>
        bool HasLocalOverride(string experimentId);
    }
}
