/*
 * Declares extracting a zip file into a destination folder, returning a boolean.
 */
namespace Amazon.CloudDrive.Helpers
{
    public interface IZipFile
    {
        bool Extract(string zipFullPath, string destinationFolder);
    }
}
