/*
 * Asks for the Selective Sync window to be shown, carrying where the request came from and a view
 * model for the window. The full constructor requires a non-null view model; the empty one leaves
 * both properties unset.
 */
using System;
using Amazon.CloudDrive.UI.SelectiveSync;
using ReactiveUI;

namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating user wants to show Selective Sync window.
/// </summary>
public class ShowSelectiveSyncWindowIntent : UserIntentEvent
{
    public ShowSelectiveSyncWindowIntent()
    {
    }

    public ShowSelectiveSyncWindowIntent(SelectiveSyncWindowSource source, SelectiveSyncWindowViewModel selectiveSyncWindowViewModel)
    {
        if (selectiveSyncWindowViewModel == null)
        {
            throw new ArgumentNullException(nameof(selectiveSyncWindowViewModel));
        }

        Source = source;
        SelectiveSyncWindowViewModel = selectiveSyncWindowViewModel;
    }

    public SelectiveSyncWindowSource Source { get; set; }
    
    public SelectiveSyncWindowViewModel SelectiveSyncWindowViewModel { get; set; }
}
