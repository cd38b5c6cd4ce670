/*
 * App icon operations: initialize, switch AppMode, show the status window, and balloon tips with a
 * 7000 default timeout.
 */
using Amazon.CloudDrive.Infrastructure;

namespace Amazon.CloudDrive.Services;

public interface IAppIconService
{
    void Initialize();

    void SwitchMode(AppMode mode);

    void ShowStatusWindow();

    void ShowBalloonTip(string title, string message, int timeout = 7000);
}
