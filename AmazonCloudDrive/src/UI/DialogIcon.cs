/*
 * Dialog icons; None is 0, yet ShowModalPrompt defaults to Information.
 */
using AppKit;

namespace Amazon.CloudDrive.UI
{
    public enum DialogIcon
    {
        None,
        Information,
        Warning,
        Error
    }
}
