using System;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    /// <summary>
    /// Turns the legacy sync folder mode off, e.g. when the sync folder has gone; a no-op when it is already off.
    /// </summary>
    public class DisableSyncIntentHandler : IntentEventHandler<DisableSyncIntent>
    {
        [AllowNull] private readonly IAppModeHandler _appModeHandler;

        public DisableSyncIntentHandler([AllowNull] IAppModeHandler appModeHandler)
        {
            _appModeHandler = appModeHandler ?? throw new ArgumentNullException(nameof(appModeHandler));
        }

        protected override void Execute(DisableSyncIntent value)
        {
            _appModeHandler.DisableSync();
        }
    }
}
