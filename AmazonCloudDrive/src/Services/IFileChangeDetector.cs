/*
 * Compares a stored record with a file-system object, optionally given a system file identifier,
 * and returns ChangeIndicator flags. TRecord is contravariant, so a detector for a base record
 * type also accepts derived records.
 */
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Services.FileSystem.Model;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services;

public interface IFileChangeDetector<in TRecord> where TRecord : IRecord
{
    ChangeIndicator DetectChanges(TRecord record, IFileSystemObject fso, [CanBeNull] SystemFileIdentifier systemFileIdentifier = null);
}
