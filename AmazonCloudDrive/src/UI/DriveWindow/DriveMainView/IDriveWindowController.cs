/*
 * Begins a sheet for an AppKit NSWindow. The launch source is optional and defaults to
 * DriveWindowLaunchSource.Unknown.
 */
using AppKit;
using Amazon.CloudDrive.Services.ModalWindow;
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView
{
    public interface IDriveWindowController
    {
        void BeginSheet(NSWindow window, DriveWindowLaunchSource launchSource = DriveWindowLaunchSource.Unknown);
    }
}
