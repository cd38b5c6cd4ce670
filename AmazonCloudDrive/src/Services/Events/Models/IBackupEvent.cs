/*
 * Backup event contract exposing only the schedule id it concerns.
 */
namespace Amazon.CloudDrive.Services.Events.Models;

public interface IBackupEvent
{
    string ScheduleId { get; }
}
