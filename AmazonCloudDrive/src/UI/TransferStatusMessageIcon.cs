/*
 * Icons for transfer status messages, from Waiting at 0 through Canceled.
 */
using Amazon.CloudDrive.Infrastructure.State;
using AppKit;

namespace Amazon.CloudDrive.UI
{
    public enum TransferStatusMessageIcon
    {
        Waiting,
        Transferring,
        Succeeded,
        CompletedWithErrors,
        Canceled
    }
}
