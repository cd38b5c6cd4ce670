namespace Amazon.CloudDrive.UI.SelectiveSync
{
    /// <summary>
    /// Where the selective sync window was opened from. The onboarding and preferences windows
    /// hold it as a sheet; from its own entry point no folder starts selected.
    /// </summary>
    public enum SelectiveSyncWindowSource
    {
        SelectiveSync,
        Onboarding,
        Preferences
    }
}
