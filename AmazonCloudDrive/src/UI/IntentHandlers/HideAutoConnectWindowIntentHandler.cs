/*
 * Hides the auto-connect prompt for one drive path. If that drive's window is the one currently
 * shown, the window is closed; otherwise the matching pending entry is removed from the window
 * queue. Volumes are compared to the path ordinally and case-insensitively.
 */
using System;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.UI.AutoConnectWindow;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class HideAutoConnectWindowIntentHandler : IntentEventHandler<HideAutoConnectWindowIntent>
    {
        [AllowNull] private readonly IAutoConnectWindowService _autoConnectWindowService;
        [AllowNull] private readonly IWindowQueue<DriveDetails> _autoConnectWindowQueue;

        public HideAutoConnectWindowIntentHandler([AllowNull] IAutoConnectWindowService autoConnectWindowService, [AllowNull] IWindowQueue<DriveDetails> autoConnectWindowQueue)
        {
            _autoConnectWindowService = autoConnectWindowService ??
                                        throw new ArgumentNullException(nameof(autoConnectWindowService));
            _autoConnectWindowQueue = autoConnectWindowQueue ??
                            throw new ArgumentNullException(nameof(autoConnectWindowQueue));

        }

        protected override void Execute(HideAutoConnectWindowIntent value)
        {
            // A null current entry or a null Volume counts as no match. Closing returns at once,
            // so the queue is not searched in that case.
            if (_autoConnectWindowQueue.Current?.Volume?.Equals(value.Path, StringComparison.OrdinalIgnoreCase) ?? false)
            {
                _autoConnectWindowService.Close();
                return;
            }
            // Uses the same match through RemoveFirst; entries with a null Volume never match.
            _autoConnectWindowQueue.RemoveFirst(d => d.Volume?.Equals(value.Path, StringComparison.OrdinalIgnoreCase) ?? false);
        }
    }
}
