/*
 * Reasons a folder can be left out of sync, with None as the zero value.
 */
namespace Amazon.CloudDrive.Services.FilesSync.Model
{
    public enum ExcludedFolderReason
    {
        None,
        ProtectedFolder,
        ManualUpload,
        NewCloudFolder
    }
}
