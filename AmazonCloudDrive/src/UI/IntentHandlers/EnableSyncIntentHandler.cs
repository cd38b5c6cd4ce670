using System;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    /// <summary>
    /// Turns the legacy sync folder mode on (preferences or menu bar); a no-op when it is already on.
    /// </summary>
    public class EnableSyncIntentHandler : IntentEventHandler<EnableSyncIntent>
    {
        [AllowNull] private readonly IAppModeHandler _appModeHandler;

        public EnableSyncIntentHandler([AllowNull] IAppModeHandler appModeHandler)
        {
            _appModeHandler = appModeHandler ?? throw new ArgumentNullException(nameof(appModeHandler));
        }

        protected override void Execute(EnableSyncIntent value)
        {
            _appModeHandler.EnableSync();
        }
    }
}
