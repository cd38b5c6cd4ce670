/*
 * Activity display modes; Processing is the default value 0.
 */
using ReactiveUI;

namespace Amazon.CloudDrive.UI.ActivityWindow
{
    public enum ActivityDisplayMode
    {
        Processing,
        Waiting
    }
}
