/*
 * Returns warning strings for a local path, one of them plural.
 */
namespace Amazon.CloudDrive.UI
{
    public interface IAllowedScheduleFolderStrategy
    {
        string GetScheduleFolderWarning(string localPath);
        string GetWarningPlural(string localPath);
    }
}
