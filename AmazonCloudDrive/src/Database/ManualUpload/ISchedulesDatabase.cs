using JetBrains.Annotations;
using Amazon.CloudDrive.Services.CloudDrive.Model;
namespace Amazon.CloudDrive.Database.ManualUpload;

using System.Collections.Generic;

using Amazon.CloudDrive.Services.FileSystem;

public interface ISchedulesDatabase
{
    IEnumerable<IScheduleRecord> GetAllSchedules();

    /// <summary>
    /// updateRecord picks update over insert.
    /// </summary>
    bool SaveScheduleRecord( IScheduleRecord record, bool updateRecord );

    bool DeleteScheduleRecord( IScheduleRecord record );

    bool UpdateSchedulePauseState( IScheduleRecord record, bool toPause );

    /// <summary>
    /// Pauses or resumes every schedule at once.
    /// </summary>
    bool UpdateSchedulesPauseState( bool toPause );

    public void UpdateExternalDrivePath( string scheduleId, string oldSchedulePath, string newSchedulePath );

    /*
     * Whenever we add new properties to drive details, those new properties must be added to the schedule records as well.
     * This method would be called when user adds an external drive so that the new properties are available in schedule records immediately.
     */
    public void AddExternalDriveDetails( IEnumerable<IScheduleRecord> schedules, DriveDetails driveDetails );

    public void UpdateExternalDriveDetails( string oldExternalDriveId, DriveDetails driveDetails );

    IScheduleRecord Find( string scheduleId );

    /// <summary>
    /// Lists schedules on one drive, for example to act on them together when that drive is
    /// removed.
    /// </summary>
    IEnumerable<ScheduleRecord> SchedulesInDrive( string driveIdentifier );

    IEnumerable<DriveInfo> GetAllDrives();

    void DeleteAll();
}
