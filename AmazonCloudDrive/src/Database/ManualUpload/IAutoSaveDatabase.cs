/*
 * Declares the store of auto-save records, keyed by schedule id and local path. Records are read
 * for a whole schedule (optionally only the children of a relative path), for a directory together
 * with its immediate children, or for a list of paths. Every save takes an UploadRecord alongside
 * its auto-save record, either singly or as paired sequences. Deletes work per record, per
 * schedule or per local path.
 */
using System.Collections.Generic;

using JetBrains.Annotations;

namespace Amazon.CloudDrive.Database.ManualUpload;

public interface IAutoSaveDatabase
{
    IEnumerable<AutoSaveRecord> GetRecordsForScheduleId( string scheduleId, string? childrenOfRelativePath = null );

    [CanBeNull]
    AutoSaveRecord? GetAutoSaveRecordByLocalPath( string path, string scheduleId );

    bool SaveAutoSaveRecord( UploadRecord uploadRecord, AutoSaveRecord autoSaveRecord );

    int SaveAutoSaveRecords( IEnumerable<UploadRecord> uploadRecords, IEnumerable<AutoSaveRecord> autoSaveRecords );

    bool DeleteAutoSaveRecord(AutoSaveRecord record);
    
    int DeleteAutoSaveRecords(IEnumerable<AutoSaveRecord> records);

    IReadOnlyCollection<AutoSaveRecord> GetCurrentDirectoryAndImmediateChildrenRecords( string scheduleId, string parentPath );

    IReadOnlyCollection<AutoSaveRecord> GetAutoSaveRecordsByPath( IEnumerable<string> paths, string scheduleId );

    int DeleteAutoSaveRecordsForScheduleId( string scheduleId );

    int DeleteAutoSaveRecordsByLocalPath( string currentPath, string schedulePath, string scheduledId );
}
