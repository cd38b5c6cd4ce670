/*
 * Extends the shared record shape with the schedule root, parent and relative paths, plus a
 * file-system identifier.
 */
using Amazon.CloudDrive.Services.FileSystem.Model;

namespace Amazon.CloudDrive.Database;

public interface IAutoSaveRecord : IRecord
{
    string SchedulePath { get; }

    string ParentPath { get; }

    string RelativePath { get; }

    string RelativeParentPath { get; }

    SystemFileIdentifier SystemFileIdentifier { get; }
}
