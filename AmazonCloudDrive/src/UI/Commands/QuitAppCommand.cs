namespace Amazon.CloudDrive.UI.Commands
{
    /// <summary>
    /// Quits the app through its shutdown sequence.
    /// </summary>
    public class QuitAppCommand : CommandBase
    {
        private readonly IAppShutdown _appShutdown;

        public QuitAppCommand(IAppShutdown appShutdown)
        {
            _appShutdown = appShutdown;
        }

        public override void Execute(object parameter) => _appShutdown.Quit();
    }
}
