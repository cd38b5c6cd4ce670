using System;
using System.Diagnostics.CodeAnalysis;

// ReSharper disable once CheckNamespace

namespace Amazon.CloudDrive.Services.Events
{
    /// <summary>
    /// Base for conditional handlers of transfer events.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public abstract class ConditionalTransferEventHandler : ConditionalEventHandler<ITransferEvent>, IConditionalTransferEventHandler
    {
        /// <summary>
        /// Shares the satisfied-key logic of the base; derived classes only handle ITransferEvent.
        /// </summary>
        public ConditionalTransferEventHandler(ICustomerSettings customerSettings) : base(customerSettings)
        {
            _ = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
        }
    }
}
