/*
 * A startup task that does no work: its run returns an already completed task, and the constructor
 * only requires a non-null logger.
 */
using System;
using System.Threading.Tasks;
using Serilog;

namespace Amazon.CloudDrive.StartupTasks
{
    public sealed class EnableINetEmulationTask : StartupTask
    {
        private readonly ILogger _logger;

        public EnableINetEmulationTask(ILogger logger)
        {
            Check.NotNull(logger, nameof(logger));
            _logger = logger;
        }

        protected override Task InternalRun(StartupContext args)
        {
            return Task.CompletedTask;
        }
    }
}
