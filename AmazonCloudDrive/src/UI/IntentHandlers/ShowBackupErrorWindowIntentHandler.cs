/*
 * Handles each ShowBackupErrorWindowIntent by passing the intent's Id to the injected error window
 * service's Show. The Id is not checked here, so a null or unknown Id reaches the service as it
 * is.
 */
using System;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.BackupErrorWindow;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    /// <summary>
    /// Opens the error window of the backup whose schedule id the intent carries.
    /// </summary>
    public class ShowBackupErrorWindowIntentHandler : IntentEventHandler<ShowBackupErrorWindowIntent>
    {
        [AllowNull] private readonly IBackupErrorWindowService _backupErrorWindowService;

        public ShowBackupErrorWindowIntentHandler([AllowNull] IBackupErrorWindowService backupErrorWindowService)
        {
            // AllowNull only keeps NullGuard from adding a check; this explicit one still throws
            // on null.
            _backupErrorWindowService = backupErrorWindowService ??
                                        throw new ArgumentNullException(nameof(backupErrorWindowService));
        }

        protected override void Execute(ShowBackupErrorWindowIntent value)
        {
            _backupErrorWindowService.Show(value.Id);
        }
    }
}
