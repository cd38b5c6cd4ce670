/*
 * Declares schedule management over stored schedule records: saving a record with an optional
 * ScheduleError, deleting, pausing one schedule or all, finding one by id or local path, and
 * adding or updating external drive details. ListSchedules takes only optional filters, so a
 * caller names just the ones it needs, e.g. ListSchedules(isPaused: false, count: 5).
 */
using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Services.FileSystem;

namespace Amazon.CloudDrive.Database.ManualUpload;

public interface ISchedulesManager
{
    bool SaveScheduleRecord( IScheduleRecord record, ScheduleError error = ScheduleError.None );

    bool DeleteScheduleRecord( IScheduleRecord record );

    IEnumerable<IScheduleRecord> ListSchedules(
        bool? isPaused = null, 
        string driveIdentifier = null, 
        int? count = null, 
        DateTimeOffset? maxLastQuickScanTime = null,
        DateTimeOffset? maxLastDeepScanTime = null,
        string pathBeginning = null,
        bool? skipNonRetriableErrors = null
        );

    void UpdateSchedulePauseState( IScheduleRecord record, bool pause );

    bool UpdateSchedulesPauseState( bool pause);

    public void UpdateExternalDrivePath( IScheduleRecord scheduleRecord, DriveDetails driveDetails );

    public void UpdateExternalDriveDetails( string oldExternalDriveId, DriveDetails driveDetails );

    public void AddExternalDriveDetails( DriveDetails driveDetails, string startingPath );

    IScheduleRecord GetScheduleRecordById( string scheduleId );
    
    IScheduleRecord GetScheduleRecordByPath( string localPath );
}
