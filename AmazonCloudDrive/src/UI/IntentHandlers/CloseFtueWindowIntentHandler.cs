/*
 * Handles each CloseFtueWindowIntent by closing the first-run window through the injected window
 * service; nothing in the intent is read.
 */
using System;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.FtueWindow;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    /// <summary>
    /// Closes the first-run window when its view model asks to (finished or skipped).
    /// </summary>
    public class CloseFtueWindowIntentHandler : IntentEventHandler<CloseFtueWindowIntent>
    {
        [AllowNull] private readonly IFtueWindowService _ftueWindowService;

        public CloseFtueWindowIntentHandler([AllowNull] IFtueWindowService ftueWindowService)
        {
            // Despite AllowNull, which only keeps NullGuard from adding its own check, this
            // constructor still rejects null with ArgumentNullException.
            _ftueWindowService = ftueWindowService ?? throw new ArgumentNullException(nameof(ftueWindowService));
        }

        protected override void Execute(CloseFtueWindowIntent value)
        {
            _ftueWindowService.Close();
        }
    }
}
