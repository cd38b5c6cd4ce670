/*
 * Values for the upload interfaces' nullable suppress argument.
 */
namespace Amazon.CloudDrive.Services.CloudDrive;

public enum SuppressFileUpload
{
    Deduplication,
    Processing,
    Transcoding,
    All
}
