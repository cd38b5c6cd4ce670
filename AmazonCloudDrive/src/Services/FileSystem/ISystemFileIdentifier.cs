/*
 * Contract that maps a local path, together with whether it names a file or folder, to a system
 * file identifier.
 */
using Amazon.CloudDrive.Services.FileSystem.Model;

namespace Amazon.CloudDrive.Services.FileSystem
{
    public interface ISystemFileIdentifier
    {
        SystemFileIdentifier GetFileIdFromPath(TargetType targetType, string path);
    }
}
