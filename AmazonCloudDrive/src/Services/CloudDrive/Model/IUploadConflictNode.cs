/*
 * Upload conflict error message and code; ConflictNodeId is read-only and may be null.
 */
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.CloudDrive.Model;

public interface IUploadConflictNode
{
    string Message { get; set; }
    string ErrorCode { get; set; }
    [CanBeNull] string ConflictNodeId { get; }
}
