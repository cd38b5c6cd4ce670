/*
 * Clears finished manual uploads after the user agrees. The drive window shows a modal
 * confirmation dialog. Only the positive button clears completed records from the manual upload
 * database and records a status-click business metric. Cancel, or any other result, changes
 * nothing and records nothing.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.Intents;
using Autofac;
using Strings = Amazon.CloudDrive.Resources.Strings;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class ClearCompletedUploadsIntentHandler : AsyncIntentEventHandler<ClearCompletedUploadsIntent>
    {
        private readonly IManualUploadDatabase _db;
        private readonly IDriveWindowService _driveWindowService;

        public ClearCompletedUploadsIntentHandler(IManualUploadDatabase db, 
                                                  IDriveWindowService driveWindowService)
        {
            // Both dependencies are checked when the handler is built, so a missing registration
            // fails then and not when the intent first arrives.
            _db = db ?? throw new ArgumentNullException(nameof(db));
            _driveWindowService = driveWindowService ?? throw new ArgumentNullException(nameof(driveWindowService));
        }

        protected override async Task ExecuteAsync(ClearCompletedUploadsIntent value)
        {
            // The drive window service hands its dialog service to this callback.
            // ConfigureAwait(false) means the code after the await may run off the UI context.
            var result = await _driveWindowService.ShowModalDialog(dialogService => dialogService.ShowModalDialog(
                                                                       Strings.clouddrive_desktop_statuswindow_clearcompletedconfirmationheader,
                                                                       Strings.clouddrive_desktop_statuswindow_uploads_clearcompletedconfirmationtextmessage,
                                                                       Strings.clouddrive_desktop_statuswindow_clearcompletedbuttontitle,
                                                                       Strings.clouddrive_desktop_cancel))
                                                  .ConfigureAwait(false);

            if (result == DialogResult.PositiveActionClicked)
            {
                // This runs only on the positive action. The database call and the metric below
                // both use the "ManualUpload" label.
                _db.ClearCompleted("ManualUpload");

                // The metric is recorded only after the clear call returns, with a count of 1.
                App.AddBusinessMetric(BusinessMetrics.StatusClick, 1, "Clear", "ManualUpload");
            }
        }
    }
}
