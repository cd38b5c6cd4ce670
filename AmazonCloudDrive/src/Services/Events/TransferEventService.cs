/*
 * Event service for ITransferEvent. EventServiceBase supplies publishing, scheduled consumer
 * dispatch, slow-handler logging and subscription, and this type adds only null checks.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Serilog;

// ReSharper disable once CheckNamespace
// ReSharper disable RedundantUsingDirective

namespace Amazon.CloudDrive.Services.Events
{
    public class TransferEventService : EventServiceBase<ITransferEvent>, ITransferEventService
    {
        public TransferEventService(IScheduler scheduler, ILogger logger) : base(scheduler, logger)
        {
                _ = scheduler ?? throw new ArgumentNullException(nameof(scheduler));
                _ = logger ?? throw new ArgumentNullException(nameof(logger));
        }
    }
}
