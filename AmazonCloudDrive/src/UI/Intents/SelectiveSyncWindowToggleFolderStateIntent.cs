namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Intent indicating toggling of all sync'd folders in the selective sync window is required
/// </summary>
public class SelectiveSyncWindowToggleFolderStateIntent : UserIntentEvent
{
    public SelectiveSyncWindowToggleFolderStateIntent()
    {
    }
    
    /// <summary>
    /// True asks for all folders to be selected. False is also the value left by the parameterless
    /// constructor.
    /// </summary>
    public SelectiveSyncWindowToggleFolderStateIntent(bool selectAll)
    {

        SelectAll = selectAll;

    }

    public bool SelectAll { get; set; }
}
