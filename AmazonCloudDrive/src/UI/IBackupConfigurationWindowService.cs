namespace Amazon.CloudDrive.UI
{
    /// <summary>
    /// The backup configuration sheet; callers show its dialogs and close it.
    /// </summary>
    public interface IBackupConfigurationWindowService : IWindowServiceBase
    {
    }
}
