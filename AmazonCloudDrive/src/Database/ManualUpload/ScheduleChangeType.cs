/*
 * Names the kind of change made to a schedule; Unknown is zero.
 */
namespace Amazon.CloudDrive.Database.ManualUpload;

public enum ScheduleChangeType
{
    Unknown,
    Create,
    Modify,
    Delete
}
