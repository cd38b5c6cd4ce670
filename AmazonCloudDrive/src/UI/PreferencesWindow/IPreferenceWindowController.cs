using AppKit;

namespace Amazon.CloudDrive.UI.PreferencesWindow
{
    /// <summary>
    /// Lets another window (selective sync) be shown as a sheet on the preferences window.
    /// </summary>
    public interface IPreferenceWindowController
    {
        /// <summary>
        /// Opens the preferences window when needed and begins the given window as its sheet.
        /// </summary>
        void BeginSheet(NSWindow window);
    }
}
