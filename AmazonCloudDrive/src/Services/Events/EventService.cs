/*
 * Event service for ICloudDriveEvent, with publishing, scheduled hand-off to consumers,
 * slow-handler logging and subscription all inherited from EventServiceBase; the constructor only
 * adds its own null checks.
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
    public class EventService : EventServiceBase<ICloudDriveEvent>, IEventService
    {
        public EventService(IScheduler scheduler, ILogger logger) : base(scheduler, logger)
        {
                _ = scheduler ?? throw new ArgumentNullException(nameof(scheduler));
                _ = logger ?? throw new ArgumentNullException(nameof(logger));
        }
    }
}
