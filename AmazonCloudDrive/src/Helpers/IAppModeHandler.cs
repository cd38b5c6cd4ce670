namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Interface for enabling, disabling, and checking if the app has sync enabled.
    /// </summary>
    public interface IAppModeHandler
    {
        /// <summary>
        /// Enables sync.
        /// </summary>
        void EnableSync();

        /// <summary>
        /// Disables sync.
        /// </summary>
        void DisableSync();

        /// <summary>
        /// Indicates whether sync mode is on.
        /// </summary>
        bool IsSyncModeOn { get; }
    }
}
