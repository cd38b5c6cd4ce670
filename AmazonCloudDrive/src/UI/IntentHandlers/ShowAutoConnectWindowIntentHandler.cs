/*
 * Passes a drive's details from the intent to the auto-connect window queue, whose ShowNext
 * handles displaying the window.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class ShowAutoConnectWindowIntentHandler : IntentEventHandler<ShowAutoConnectWindowIntent>
    {
        [AllowNull] private readonly IWindowQueue<DriveDetails> _autoConnectWindowQueue;
        public ShowAutoConnectWindowIntentHandler([AllowNull] IWindowQueue<DriveDetails> autoConnectWindowQueue)
        {

            _autoConnectWindowQueue = autoConnectWindowQueue ??
                            throw new ArgumentNullException(nameof(autoConnectWindowQueue));
        }

        /// <summary>
        /// Execute is async void, so its caller returns at the first await and does not wait for
        /// ShowNext to finish. The trailing return has no effect.
        /// </summary>
        protected override async void Execute(ShowAutoConnectWindowIntent value)
        {
            await _autoConnectWindowQueue.ShowNext(value.DriveDetails).ConfigureAwait(false);

            return;
        }
    }
}
