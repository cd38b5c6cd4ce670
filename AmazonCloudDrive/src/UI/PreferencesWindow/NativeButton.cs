using AppKit;

namespace Amazon.CloudDrive.UI.PreferencesWindow
{
    /// <summary>
    /// A plain AppKit button (checkbox or radio) for the preference tabs, left unthemed unlike
    /// DriveButton. The tabs place it with layout constraints, so it does not turn its
    /// autoresizing mask into constraints.
    /// </summary>
    public class NativeButton : NSButton
    {
        public NativeButton()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
        }
    }
}
