/*
 * Opens the release notes window and records a window-opened health metric.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.ReleaseNotesWindow;
using NullGuard;
using System;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class ShowReleaseNotesWindowIntentHandler : IntentEventHandler<ShowReleaseNotesWindowIntent>
    {
        [AllowNull] private readonly IReleaseNotesWindowService _releaseNotesWindowService;
        public ShowReleaseNotesWindowIntentHandler([AllowNull] IReleaseNotesWindowService releaseNotesWindowService)
        {

            // A null service throws ArgumentNullException when the handler is constructed.
            _releaseNotesWindowService = releaseNotesWindowService ??
                            throw new ArgumentNullException(nameof(releaseNotesWindowService));
        }

        protected override void Execute(ShowReleaseNotesWindowIntent value)
        {
            // The metric is recorded before Show is called, so the request is counted even if Show
            // then throws.
            App.AddHealthMetricWithDimensions(HealthMetrics.WindowOpened.ReleaseNotes, 1);
            _releaseNotesWindowService.Show();
        }
    }
}
