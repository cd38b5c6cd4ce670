/*
 * Startup context values, numbered in sequence from None as 0 because none is given an explicit
 * value.
 */
namespace Amazon.CloudDrive
{
    public enum AppStartupFlags
    {
        None,
        Installed,
        Updated,
        AutoStart,
        Restart,
        StartMenu,
        Desktop,
        AutoPlay,
        TrayActive,
        TrayInactive,
        Testing,
        RestartFromSignout
    }
}
