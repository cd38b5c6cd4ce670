/*
 * Opens a URL string through a single void method.
 */
namespace Amazon.CloudDrive.Services;

public interface IBrowserLauncher
{
    void LaunchUrl(string url);
}
