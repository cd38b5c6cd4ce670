/*
 * Handles ShowSelectiveSyncWindowIntent by handing the view model and source it carries to the
 * selective sync window service; the preferences sync tab, for one, publishes it with the
 * Preferences source.
 */
using System;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.SelectiveSync;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    /// <summary>
    /// Opens the selective sync window on the view model the intent carries.
    /// </summary>
    public class ShowSelectiveSyncWindowIntentHandler : IntentEventHandler<ShowSelectiveSyncWindowIntent>
    {
        [AllowNull] private readonly ISelectiveSyncWindowService _selectiveSyncWindowService;

        public ShowSelectiveSyncWindowIntentHandler([AllowNull] ISelectiveSyncWindowService selectiveSyncWindowService)
        {
            _selectiveSyncWindowService = selectiveSyncWindowService ??
                                          throw new ArgumentNullException(nameof(selectiveSyncWindowService));
        }

        protected override void Execute(ShowSelectiveSyncWindowIntent value)
        {
            // Both values pass through unchanged; the service uses the source to pick the window
            // that holds the new one as a sheet.
            _selectiveSyncWindowService.Show(value.SelectiveSyncWindowViewModel, value.Source);
        }
    }
}
