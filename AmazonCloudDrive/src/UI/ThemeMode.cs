/*
 * Light or Dark; Light is the default value 0.
 */
namespace Amazon.CloudDrive.UI
{
    public enum ThemeMode
    {
        Light,
        Dark
    }
}
