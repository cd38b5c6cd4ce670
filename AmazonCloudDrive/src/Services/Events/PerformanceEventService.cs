/*
 * Event service for IPerformanceEvent. Publishing, scheduled forwarding to consumers, slow-handler
 * logging and subscription all come from EventServiceBase, and only null checks are added here.
 */
using System;
using System.Reactive.Concurrency;
using System.Reactive.Disposables;
using System.Reactive.Subjects;
using Amazon.CloudDrive.Services.Events.Models;
using Serilog;

// ReSharper disable once CheckNamespace
// ReSharper disable RedundantUsingDirective

namespace Amazon.CloudDrive.Services.Events
{
    public class PerformanceEventService : EventServiceBase<IPerformanceEvent>, IPerformanceEventService
    {
        public PerformanceEventService(IScheduler scheduler, ILogger logger) : base(scheduler, logger)
        {
                _ = scheduler ?? throw new ArgumentNullException(nameof(scheduler));
                _ = logger ?? throw new ArgumentNullException(nameof(logger));
        }
    }
}
