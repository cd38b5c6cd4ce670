/*
 * Gives the empty-backups view one command that publishes a LaunchGetStartedIntent on the injected
 * event service. The service is held only by the command's closure, not in a field.
 */
using System;
using System.Windows.Input;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackup
{
    /// <summary>
    /// Shown when there are no backups; its only action opens the getting-started view.
    /// </summary>
    public class EmptyBackupStateViewModel : ReactiveLiteObject
    {
        public EmptyBackupStateViewModel(IEventService eventService)
        {
            if (eventService == null) {
                throw new ArgumentNullException("eventService", "[NullGuard] eventService is null.");
            }
            // The command is always enabled and ignores its argument; each execution publishes a
            // new intent.
            OpenGetStartedCommand = new DelegateCommand(a => {
                                                            eventService.Publish(new LaunchGetStartedIntent());
                                                        }, _ => true);
        }

        public ICommand OpenGetStartedCommand { get; }
    }
}
