/*
 * Names three sources of a delete: unselecting locally, a cloud move into an unselected folder, or
 * a local delete.
 */
namespace Amazon.CloudDrive.Services.FilesSync.Model
{
    public enum DeleteSource
    {
        UnselectedLocally,
        MovedFileToUnselectedFolderInCloud,
        LocalDelete
    }
}
