/*
 * Contract for uploading a manual-upload record, with optional cancellation, and for getting or
 * creating the last ancestor cloud node of a local file-system object.
 */
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FileSystem.Model;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.CloudDrive;

public interface IBackupStorageService
{
    Task<Amazon.CloudDrive.Services.ManualUpload.UploadResult> Upload(Amazon.CloudDrive.Database.ManualUpload.UploadRecord record, CancellationToken cancellationToken = default);
    Task<Node> GetOrCreateLastAncestor(IFileSystemObject fso);
}
