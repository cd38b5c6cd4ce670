/*
 * Contract that stores and reads a sync status per path for icon overlays, with an Initialize
 * step.
 */
using Amazon.CloudDrive.Services.FilesSync;

namespace Amazon.CloudDrive.Services.IconOverlays
{
    public interface IIconOverlayService
    {
        void Initialize();
        SyncStatus GetStatus(string path);
        void SetStatus(string path, SyncStatus status);
    }
}
