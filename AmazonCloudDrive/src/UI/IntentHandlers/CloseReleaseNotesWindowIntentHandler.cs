/*
 * Closes the release notes window through its window service when the matching intent is handled.
 */
using System.Net.NetworkInformation;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.ReleaseNotesWindow;
using Autofac;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    class CloseReleaseNotesWindowIntentHandler : IntentEventHandler<CloseReleaseNotesWindowIntent>
    {
        private readonly IReleaseNotesWindowService _releaseNotesWindowService;

        public CloseReleaseNotesWindowIntentHandler(IReleaseNotesWindowService releaseNotesWindowService)
        {
            // There is no null check here, so a null service only fails when Execute runs.
            _releaseNotesWindowService = releaseNotesWindowService;
        }

        protected override void Execute(CloseReleaseNotesWindowIntent value)
        {
            _releaseNotesWindowService.Close();
        }
    }
}
