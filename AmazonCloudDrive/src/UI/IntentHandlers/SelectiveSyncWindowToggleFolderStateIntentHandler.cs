/*
 * Applies the selective sync window's toggle to its view model, selecting or unselecting all
 * folders, and records a business metric for the action taken.
 */
using System;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.SelectiveSync;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class SelectiveSyncWindowToggleFolderStateIntentHandler
        : IntentEventHandler<SelectiveSyncWindowToggleFolderStateIntent>
    {
        [AllowNull]
        private readonly ISelectiveSyncWindowService _selectiveSyncWindow;

        public SelectiveSyncWindowToggleFolderStateIntentHandler(
            [AllowNull] ISelectiveSyncWindowService selectiveSyncWindow)
        {
            // A null window service throws ArgumentNullException at construction.
            _selectiveSyncWindow = selectiveSyncWindow ?? throw new ArgumentNullException(nameof(selectiveSyncWindow));
        }

        protected override void Execute(SelectiveSyncWindowToggleFolderStateIntent intent)
        {
            // SelectAll true selects every folder and false unselects every folder; the handler
            // has no partial case. The metric follows the branch taken.
            if (intent.SelectAll)
            {
                _selectiveSyncWindow.SelectiveSyncWindowViewModel.SelectAllFolders();
                App.AddBusinessMetric(BusinessMetrics.SelectiveSyncSelectAll);
            }
            else
            {
                _selectiveSyncWindow.SelectiveSyncWindowViewModel.UnselectAllFolders();
                App.AddBusinessMetric(BusinessMetrics.SelectiveSyncDeselectAll);
            }
        }
    }
}
