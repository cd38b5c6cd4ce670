/*
 * Sets and reads the application's startup-item status, and both calls return a bool.
 */
namespace Amazon.CloudDrive
{
    public interface IAppStartup
    {
        bool SetApplicationStartupStatus(bool shouldSetApplicationAsStartupItem);

        bool GetApplicationStartupStatus();
    }
}
