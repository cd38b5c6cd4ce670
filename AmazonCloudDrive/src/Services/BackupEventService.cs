/*
 * Provides the backup-event service by specializing the shared event-service base for
 * IBackupEvent, passing the scheduler and logger through to it and rejecting null for either.
 */
namespace Amazon.CloudDrive.Services
{
    using System;
    using System.Reactive.Concurrency;
    using Amazon.CloudDrive.Services.Events;
    using Amazon.CloudDrive.Services.Events.Models;
    using JetBrains.Annotations;
    using Serilog;

    public class BackupEventService : EventServiceBase<IBackupEvent>, IBackupEventService
    {
        public BackupEventService([NotNull] IScheduler scheduler, [NotNull] ILogger logger) : base(scheduler, logger)
        {
            // The base constructor has already been called with both arguments by the time these
            // checks run.
            if (scheduler == null)
            {
                throw new ArgumentNullException("scheduler", "[NullGuard] scheduler is null.");
            }
            if (logger == null)
            {
                throw new ArgumentNullException("logger", "[NullGuard] logger is null.");
            }
        }
    }
}
