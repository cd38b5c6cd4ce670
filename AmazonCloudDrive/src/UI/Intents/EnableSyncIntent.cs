namespace Amazon.CloudDrive.UI.Intents;

/// <summary>
/// Event for other components to ask that Sync be enabled.
/// Indicates source which allows analytics to track how sync enabled.
/// </summary>
public class EnableSyncIntent : UserIntentEvent
{
    public EnableSyncIntent(){}
    
    /// <summary>
    /// The source lets analytics record how sync was enabled.
    /// </summary>
    public EnableSyncIntent(ToggleSyncSource toggleSyncSource)
    {
        ToggleSyncSource = toggleSyncSource;
    }
    
    public ToggleSyncSource ToggleSyncSource { get; set; }
}
