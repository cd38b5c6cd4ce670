/*
 * Chooses small or large files when upload queries filter by size.
 */
namespace Amazon.CloudDrive.Database.ManualUpload;

public enum FileSizeFilter
{
    SmallFile = 0,
    LargeFile = 1
}
