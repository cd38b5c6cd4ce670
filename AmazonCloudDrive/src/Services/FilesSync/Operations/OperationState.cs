/*
 * The three stages of an operation: waiting, running and finished.
 */
namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public enum OperationState
    {
        Waiting,
        Running,
        Finished
    }
}
