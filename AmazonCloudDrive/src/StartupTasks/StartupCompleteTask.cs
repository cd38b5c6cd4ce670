/*
 * Sets the context's Enable to AppMode.None and publishes AppUiReadyEvent. With no RunContext
 * attribute, ShouldRunAtStartup admits it only before StartupTaskManager has run, unless the type
 * is an IWorker.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.Models;

namespace Amazon.CloudDrive.StartupTasks
{
    public class StartupCompleteTask : StartupTask
    {
        private readonly IEventService _eventService;

        public StartupCompleteTask(IEventService eventService)
        {
            Guard.NotNull(eventService, nameof(eventService));

            _eventService = eventService;
        }

        protected override Task InternalRun(StartupContext args)
        {
            args.Enable = AppMode.None;
            _eventService.Publish(new AppUiReadyEvent());
            
            return Task.FromResult(true);
        }
    }
}
