/*
 * Tab states; EmptyState is the default value 0.
 */
namespace Amazon.CloudDrive.UI.DriveWindow
{
    public enum DriveWindowTabState
    {
        EmptyState,
        MainTab
    }
}
