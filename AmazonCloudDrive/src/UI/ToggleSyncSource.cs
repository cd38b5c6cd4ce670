namespace Amazon.CloudDrive.UI
{
    // WARNING: Removing or changing any of these enums may break Weblab csm files that depend on them!
    public enum ToggleSyncSource
    {
        /// <summary>
        /// Metric data depends on these names, so don't rename or remove any.
        /// </summary>
        FromPreferences,
        FromMenuBar,
        FromSyncFolderChangeEvent
    }
}
