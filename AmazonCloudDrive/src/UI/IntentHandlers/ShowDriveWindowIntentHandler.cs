/*
 * Opens the drive window, copying the intent's screen, launch source, transfer filter and selected
 * year into the window parameters.
 */
using System;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class ShowDriveWindowIntentHandler : IntentEventHandler<ShowDriveWindowIntent>
    {
        [AllowNull] private readonly IDriveWindowService _driveWindowService;
        public ShowDriveWindowIntentHandler([AllowNull] IDriveWindowService driveWindowService)
        {

            _driveWindowService = driveWindowService ??
                            throw new ArgumentNullException(nameof(driveWindowService));
        }

        protected override void Execute(ShowDriveWindowIntent value)
        {
            // Each value is passed exactly as the intent holds it; anything the intent leaves
            // unset reaches the window service unchanged.
            _driveWindowService.Show(new DriveWindowParams { InitialScreen = value.Screen, LaunchSource = value.LaunchSource, TransferItemFilter = value.Filter, ThisDaySelectedYear = value.ThisDaySelectedYear});
        }
    }
}
