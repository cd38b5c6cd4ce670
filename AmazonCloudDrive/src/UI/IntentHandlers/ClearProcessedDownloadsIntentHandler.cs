/*
 * Clears processed manual downloads after the user agrees. It follows the same confirm-then-clear
 * flow as the upload handler, with a download-specific message. ClearProcessed takes no label. The
 * metric uses "Download", and a declined dialog is logged instead of ignored.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database.ManualDownload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.Intents;
using Autofac;
using Serilog;
using Strings = Amazon.CloudDrive.Resources.Strings;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class ClearProcessedDownloadsIntentHandler : AsyncIntentEventHandler<ClearProcessedDownloadsIntent>
    {
        private readonly IManualDownloadDatabase _db;
        private readonly IDriveWindowService _driveWindowService;
        private readonly ILogger _logger;

        public ClearProcessedDownloadsIntentHandler(IManualDownloadDatabase db,
                                                    IDriveWindowService driveWindowService,
                                                    ILogger logger)
        {
            // Each dependency, the logger included, is required at construction.
            _db = db ?? throw new ArgumentNullException(nameof(db));
            _driveWindowService = driveWindowService ?? throw new ArgumentNullException(nameof(driveWindowService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        protected override async Task ExecuteAsync(ClearProcessedDownloadsIntent value)
        {
            // The header, button and cancel strings are shared with the uploads handler; only the
            // message text differs.
            var result = await _driveWindowService.ShowModalDialog(dialogService => dialogService.ShowModalDialog(
                                                                       Strings.clouddrive_desktop_statuswindow_clearcompletedconfirmationheader,
                                                                       Strings.clouddrive_desktop_statuswindow_downloads_clearcompletedconfirmationtextmessage,
                                                                       Strings.clouddrive_desktop_statuswindow_clearcompletedbuttontitle,
                                                                       Strings.clouddrive_desktop_cancel))
                                                  .ConfigureAwait(false);

            // Every result except the positive action, including a dismissed dialog, falls through
            // to the log line below.
            if (result == DialogResult.PositiveActionClicked)
            {
                _db.ClearProcessed();
                App.AddBusinessMetric(BusinessMetrics.StatusClick, 1, "Clear", "Download");
            }
            else
            {
                // The log line is the only trace of a declined clear; nothing in the database
                // changes.
                _logger.Information("User canceled clear download history");
            }
        }
    }
}
