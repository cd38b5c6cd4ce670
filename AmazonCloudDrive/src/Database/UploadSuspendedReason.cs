/*
 * Says why uploads are suspended; only a paused schedule is named.
 */
namespace Amazon.CloudDrive.Database;

public enum UploadSuspendedReason
{
    None,
    SchedulePaused
}
