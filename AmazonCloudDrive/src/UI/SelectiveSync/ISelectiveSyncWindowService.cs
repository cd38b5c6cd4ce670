namespace Amazon.CloudDrive.UI.SelectiveSync
{
    /// <summary>
    /// The selective sync window (the cloud folders to sync).
    /// </summary>
    public interface ISelectiveSyncWindowService : IWindowService
    {
        /// <summary>
        /// Shows the window for the given model, as a sheet on the window of the source.
        /// </summary>
        void Show(SelectiveSyncWindowViewModel selectiveSyncWindowViewModel, SelectiveSyncWindowSource source);

        /// <summary>
        /// The model of the open window, null when none is open.
        /// </summary>
        SelectiveSyncWindowViewModel SelectiveSyncWindowViewModel { get; }
    }
}
