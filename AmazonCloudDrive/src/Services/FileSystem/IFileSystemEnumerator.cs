/*
 * Path-specific enumerator: CanHandlePath says whether it applies to a root, and GetTopLevelItems
 * lists that root's top-level items.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.FileSystem.Model;

namespace Amazon.CloudDrive.Services.FileSystem;

public interface IFileSystemEnumerator
{
    bool CanHandlePath(string rootPath);
    Task<IEnumerable<LocalFileSystemObject>> GetTopLevelItems(string rootPath);
}
