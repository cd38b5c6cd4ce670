/*
 * Exposes three parameterless void operations to stop or suspend the application.
 */
namespace Amazon.CloudDrive
{
    public interface IAppShutdown
    {
        void Quit();

        void Kill();

        void Sleep();
    }
}
