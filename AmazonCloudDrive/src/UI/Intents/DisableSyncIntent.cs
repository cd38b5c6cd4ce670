namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Event for other components to ask that Sync be disabled
/// To allow user to abort turning off sync, don't disconnect anything yourself.
/// </summary>
public class DisableSyncIntent : UserIntentEvent
{
    public DisableSyncIntent(){}
    
    /// <summary>
    /// The source lets analytics record how sync was turned off.
    /// </summary>
    public DisableSyncIntent(ToggleSyncSource toggleSyncSource)
    {
        ToggleSyncSource = toggleSyncSource;
    }
    
    public ToggleSyncSource ToggleSyncSource { get; set; }
}
