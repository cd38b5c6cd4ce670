/*
 * Initializes the icon overlay service on every startup in sync mode.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.IconOverlays;

namespace Amazon.CloudDrive.StartupTasks
{
    [RunContext(Mode = AppMode.Sync, Frequency = RunFrequency.Always)]
    public class InitializeIconOverlayTask : StartupTask
    {
        private readonly IIconOverlayService _iconOverlayService;

        public InitializeIconOverlayTask(IIconOverlayService iconOverlayService)
        {
            Guard.NotNull(iconOverlayService, nameof(iconOverlayService));
            _iconOverlayService = iconOverlayService;
        }

        protected override Task InternalRun(StartupContext args)
        {
            // Initialize runs synchronously on the calling thread; the returned task is already
            // complete, and its true value only fills the Task return type.
            _iconOverlayService.Initialize();
            return Task.FromResult(true);
        }
    }
}
