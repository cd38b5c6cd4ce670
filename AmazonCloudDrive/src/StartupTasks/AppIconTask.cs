/*
 * Two startup tasks, nested in one abstract holder class, both drive the app icon service through
 * the same constructor-injected IAppIconService. StartAppIcon initializes the service, and
 * StartShowingFullMenu switches it to the mode held in StartupExtensions.AppMode. Only
 * StartShowingFullMenu carries a RunContext marking it to run at every startup. Both do their work
 * synchronously and return an already-completed task.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;

namespace Amazon.CloudDrive.StartupTasks
{
    public abstract class AppIconTask
    {
        public class StartAppIcon : StartupTask
        {
            private readonly IAppIconService _appIconService;

            public StartAppIcon(IAppIconService appIconService)
            {
                if (appIconService == null)
                {
                    throw new ArgumentNullException("appIconService");
                }

                _appIconService = appIconService;
            }

            /// <summary>
            /// Initialize runs on the calling thread, so the returned task is already complete when
            /// the runner sees it.
            /// </summary>
            protected override Task InternalRun(StartupContext args)
            {
                _appIconService.Initialize();

                return Task.FromResult(true);
            }
        }


        /// <summary>
        /// RunFrequency.Always is set here only, not on StartAppIcon.
        /// </summary>
        [RunContext(Frequency = RunFrequency.Always)]
        public class StartShowingFullMenu : StartupTask
        {
            private readonly IAppIconService _appIconService;
            private readonly IEventService _eventService;

            public StartShowingFullMenu(IAppIconService appIconService, IEventService eventService)
            {
                if (appIconService == null)
                {
                    throw new ArgumentNullException("appIconService");
                }

                if (eventService == null)
                {
                    throw new ArgumentNullException("eventService");
                }

                _eventService = eventService;
                _appIconService = appIconService;
            }

            protected override Task InternalRun(StartupContext args)
            {
                // The mode comes from a static on StartupExtensions, not from args, so it must be
                // set before this task runs.
                _appIconService.SwitchMode(StartupExtensions.AppMode);

                return Task.FromResult(true);
            }
        }
    }
}
