using System;

namespace Amazon.Weblab.Client
{
    /// <summary>
    /// Represents an experiment with its unique identifier and name.
    /// </summary>
    public sealed class WeblabExperiment
    {
        /// <summary>
        /// Gets or sets the unique identifier for the experiment.
        /// </summary>
        public required string ExperimentId { get; init; }

        /// <summary>
        /// Gets or sets the name of the experiment.
        /// </summary>
        public required string Name { get; init; }
    }

    /// <summary>
    /// Represents a request to get treatment for an experiment.
    /// </summary>
    public sealed class WeblabTreatmentRequest
    {
        /// <summary>
        /// Gets or sets the obfuscated marketplace ID.
        /// </summary>
        public required string ObfuscatedMarketplaceId { get; init; }

        /// <summary>
        /// Gets or sets the experiment ID.
        /// </summary>
        public required string ExperimentId { get; init; }

        /// <summary>
        /// Gets or sets the customer ID.
        /// </summary>
        public required string CustomerId { get; init; }

        /// <summary>
        /// Gets or sets the session ID.
        /// </summary>
        public required string SessionId { get; init; }
    }

    /// <summary>
    /// Represents the result of a treatment request.
    /// </summary>
    public sealed class WeblabTreatmentResult
    {
        /// <summary>
        /// Gets or sets the treatment assigned to the customer.
        /// </summary>
        public required int Treatment { get; init; }

        /// <summary>
        /// Gets or sets the experiment ID.
        /// </summary>
        public required string ExperimentId { get; init; }
    }

    /// <summary>
    /// Represents the result of a treatment request with token.
    /// </summary>
    public sealed class WeblabTreatmentWithTokenResult
    {
        /// <summary>
        /// Gets or sets the treatment assigned to the customer.
        /// </summary>
        public required int Treatment { get; init; }

        /// <summary>
        /// Gets or sets the experiment ID.
        /// </summary>
        public required string ExperimentId { get; init; }

        /// <summary>
        /// Gets or sets the token for trigger permission.
        /// </summary>
        public required WeblabToken Token { get; init; }
    }

    /// <summary>
    /// Represents a token that can be used for trigger permission.
    /// </summary>
    public sealed class WeblabToken
    {
        /// <summary>
        /// The array is stored without copying, so changes made by the creator are visible through
        /// Data and are also what RecordTrigger sends.
        /// </summary>
        private readonly byte[] _data;

        /// <summary>
        /// Initializes a new instance of the <see cref="WeblabToken"/> class.
        /// </summary>
        /// <param name="data">The token data.</param>
        public WeblabToken(byte[] data)
        {
            // An empty array is accepted; only null is rejected.
            _data = data ?? throw new ArgumentNullException(nameof(data));
        }

        /// <summary>
        /// Gets the token data as read-only memory.
        /// </summary>
        public ReadOnlyMemory<byte> Data => new(_data);

        /// <summary>
        /// Gets the length of the token data.
        /// </summary>
        public int Length => _data.Length;

        /// <summary>
        /// Gets the underlying array
        /// </summary>
        internal byte[] GetUnderlyingArray() => _data;
    }
}
