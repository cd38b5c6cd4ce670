/*
 * Shows the activity window when a show-activity-window intent arrives; the intent's contents are
 * not read.
 */
using System;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.ActivityWindow;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class ShowActivityWindowIntentHandler : IntentEventHandler<ShowActivityWindowIntent>
    {
        [AllowNull] private readonly IActivityWindowService _activityWindowService;

        public ShowActivityWindowIntentHandler([AllowNull] IActivityWindowService activityWindowService)
        {
            // A null service throws ArgumentNullException when the handler is constructed.
            _activityWindowService = activityWindowService ??
                                     throw new ArgumentNullException(nameof(activityWindowService));
        }

        protected override void Execute(ShowActivityWindowIntent value)
        {
            _activityWindowService.Show();
        }
    }
}
