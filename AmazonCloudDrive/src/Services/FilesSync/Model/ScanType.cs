/*
 * The two scan kinds: local folder or cloud.
 */
namespace Amazon.CloudDrive.Services.FilesSync.Model
{
    public enum ScanType
    {
        FolderScan,
        CloudScan
    }
}
