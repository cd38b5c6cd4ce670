/*
 * Kinds of record change: a commit or a delete.
 */
namespace Amazon.CloudDrive.Services.Events.Models;

public enum RecordChangeType
{
    Commit,
    Delete
}
