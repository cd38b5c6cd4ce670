/*
 * Toast kinds; UnknownToast is the default value 0.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView
{
    public enum ToastType
    {
        UnknownToast,
        BackupStartedToast,
        GlobalToggleToast
    }

}
