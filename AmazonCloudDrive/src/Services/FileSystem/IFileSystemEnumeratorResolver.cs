/*
 * Picks the file-system enumerator to use for a folder path.
 */
namespace Amazon.CloudDrive.Services.FileSystem;

public interface IFileSystemEnumeratorResolver
{
    IFileSystemEnumerator GetEnumerator(string folderPath);
}
