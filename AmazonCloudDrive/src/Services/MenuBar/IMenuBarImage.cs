/*
 * Supplies an NSImage for the menu bar.
 */
using AppKit;

namespace Amazon.CloudDrive.Services.MenuBar
{
    public interface IMenuBarImage
    {
        NSImage GetImage();
    }
}
