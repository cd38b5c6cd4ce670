/*
 * Closes the About window: Execute ignores its parameter and calls Close on the injected
 * IAboutWindowService.
 */
using Amazon.CloudDrive.UI.AboutWindow;

namespace Amazon.CloudDrive.UI.Commands
{
    public class CloseAboutWindowCommand : CommandBase
    {
        readonly IAboutWindowService _aboutWindowService;

        public CloseAboutWindowCommand(IAboutWindowService aboutWindowService)
        {
            _aboutWindowService = aboutWindowService;
        }

        public override void Execute(object parameter)
        {
            _aboutWindowService.Close();
        }
    }
}
