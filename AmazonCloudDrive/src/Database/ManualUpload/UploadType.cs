using Amazon.CloudDrive.Services.CloudDrive.Model;
namespace Amazon.CloudDrive.Database.ManualUpload;

/// <summary>
/// Explicit values, as they are likely persisted with upload records.
/// </summary>
public enum UploadType
{
    Normal = 0,
    PhotosImport = 1,
    Deduped = 2,
    
    // This is very temporary, do not use this for new functionality
    Reupload = 99,
}
