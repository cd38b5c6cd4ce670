/*
 * Sorts stored content into image, video, sidecar or other; zero means None.
 */
namespace Amazon.CloudDrive.Database;

public enum ContentType
{
    None    = 0,
    Image   = 1,
    Video   = 2,
    Sidecar = 3,
    Other   = 4
}
