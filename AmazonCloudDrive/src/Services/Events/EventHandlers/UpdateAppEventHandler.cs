using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.Events.Models;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    /// <summary>
    /// Installs the update the customer asked for from the update-available notification ("Update
    /// now"), as a click on the update toast does; a failed install shows the update-failed dialog.
    /// </summary>
    public class UpdateAppEventHandler : AsyncIntentEventHandler<UpdateAppEvent>
    {
        private readonly IAppUpdateService _appUpdateService;

        public UpdateAppEventHandler(IAppUpdateService appUpdateService)
        {
            _appUpdateService = appUpdateService ?? throw new ArgumentNullException(nameof(appUpdateService));
        }

        protected override async Task ExecuteAsync(UpdateAppEvent value)
        {
            if (!await _appUpdateService.UpdateApp(value.Settings, StubInstallerMode.Unattended).ConfigureAwait(false))
            {
                await _appUpdateService.ShowUpdateFailedDialogAsync().ConfigureAwait(false);
            }
        }
    }
}
