/*
 * Reads, sets and removes named string attributes on a file path; set and remove return a bool.
 */
namespace Amazon.CloudDrive.Services.FileSystem;

public interface IExtendedFileAttributes
{
    string GetAttribute(string filePath, string attributeName);

    bool SetAttribute(string filePath, string attributeName, string attributeValue);

    bool RemoveAttribute(string filePath, string attributeName);
}
