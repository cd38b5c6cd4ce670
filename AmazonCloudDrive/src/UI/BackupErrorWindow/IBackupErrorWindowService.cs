namespace Amazon.CloudDrive.UI.BackupErrorWindow
{
    /// <summary>
    /// The backup error windows, one per schedule id.
    /// </summary>
    public interface IBackupErrorWindowService : IAsyncWindowService<string>
    {
    }
}
