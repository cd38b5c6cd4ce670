/*
 * Offers migration from sync mode to backup when a SyncToBackupMigrationIntent arrives, and
 * records health and business metrics along the way. ExecuteAsync returns at once unless sync mode
 * is on, then records a dialog-opened business metric. If a sync is running, it shows a warning
 * dialog with no button labels passed. Otherwise it shows a Yes/No confirmation and passes the
 * result to HandleUserAction. HandleUserAction records a health metric for each recognised outcome
 * and starts the migration only on Yes. If the helper reports failure, it shows a lite modal
 * window through the drive window service.
 */
using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Serilog;
using Serilog.Context;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.Services.LiteModalWindow;
using Amazon.CloudDrive.UI.DriveWindow;

namespace Amazon.CloudDrive.UI.IntentHandlers;

public class SyncToBackupMigrationIntentHandler : AsyncIntentEventHandler<SyncToBackupMigrationIntent>
{
    public SyncToBackupMigrationIntentHandler(IAppStatus appStatus, ISyncToBackupMigrationHelper syncToBackupMigrationHelper, IDialogService dialogService, IHealthMetricService healthMetricService, IBusinessMetricService businessMetricService, IAppModeHandler appModeHandler, IDriveWindowService driveWindowService)
    {
        _driveWindowService = driveWindowService;
        _appStatus = appStatus;
        _syncToBackupMigrationHelper = syncToBackupMigrationHelper;
        _dialogService = dialogService;
        _appModeHandler = appModeHandler;
        _healthMetricService = healthMetricService;
        _businessMetricService = businessMetricService;
    }

    /// <summary>
    /// Does nothing unless sync mode is on.
    /// </summary>
    protected override async Task ExecuteAsync(SyncToBackupMigrationIntent value)
    {
        if (!_appModeHandler.IsSyncModeOn)
        {
            return;
        }

        // Recorded once per invocation, before either dialog branch, so it counts attempts rather
        // than confirmations.
        _businessMetricService.AddBusinessMetric(BusinessMetrics.DialogOpened, 1, pageName: BusinessMetricPageName);

        // While a sync is running, only a warning is shown and migration is never started from
        // this path.
        if (_appStatus.IsSyncing)
        {
            // The warning's result matters only for FailedToOpen: the Warning-pivot opened metric
            // is recorded whatever the outcome, and a failure to open adds a separate
            // failed-to-open metric.
            var warningResult = await _dialogService.ShowModalDialog(Strings.clouddrive_desktop_synctobackupmigration_sync_in_progress_warning, string.Empty, null, null, false, true).ConfigureAwait(false);
            _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.SyncToBackupMigrationBanner.DialogOpened, Pivots.SyncMigrationDialog.Warning);
            if (warningResult == DialogResult.FailedToOpen)
            {
                _healthMetricService.AddHealthMetric(HealthMetrics.SyncToBackupMigrationBanner.DialogFailedToOpen);
            }
        }
        else
        {
            // Unlike the warning, this dialog gets Yes and No labels, and its result is handed on
            // to HandleUserAction for the metrics and the migration decision.
            var result = await _dialogService.ShowModalDialog(Strings.clouddrive_desktop_synctobackupmigrationconfirmation, string.Empty, Strings.clouddrive_desktop_yes, Strings.clouddrive_desktop_no).ConfigureAwait(false);
            HandleUserAction(result);
        }
    }
    
    /// <summary>
    /// Every outcome records the Migration dialog-opened metric first, even FailedToOpen, and only
    /// a positive click starts the migration.
    /// </summary>
    private void HandleUserAction(DialogResult userClicked)
    {
        _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.SyncToBackupMigrationBanner.DialogOpened, Pivots.SyncMigrationDialog.Migration);
        
        // The four outcomes below are checked in turn; a DialogResult outside them leaves only the
        // Migration opened metric recorded above.
        if (userClicked == DialogResult.PositiveActionClicked)
        {
            _healthMetricService.AddHealthMetric(HealthMetrics.SyncToBackupMigrationBanner.MigrationDialogPositiveButtonClicked);
            // A failed migration is told in the drive window, with a link to send feedback.
            if (!_syncToBackupMigrationHelper.SyncToBackupMigration())
                _driveWindowService.ShowLiteModalWindow(new SyncToBackupMigrationLiteModalViewModel());
        }
        else if (userClicked == DialogResult.NegativeActionClicked)
        {
            _healthMetricService.AddHealthMetric(HealthMetrics.SyncToBackupMigrationBanner.MigrationDialogNegativeButtonClicked);
        }
        else if (userClicked == DialogResult.CancelClicked)
        {
            _healthMetricService.AddHealthMetric(HealthMetrics.SyncToBackupMigrationBanner.MigrationDialogCancelButtonClicked);
        }
        else if (userClicked == DialogResult.FailedToOpen)
        {
            _healthMetricService.AddHealthMetric(HealthMetrics.SyncToBackupMigrationBanner.DialogFailedToOpen);
        }
    }

    /// <summary>
    /// Read only for IsSyncing, which chooses between the warning and the confirmation dialog.
    /// </summary>
    private readonly IAppStatus _appStatus;
    private readonly IDialogService _dialogService;
    private readonly IAppModeHandler _appModeHandler;
    /// <summary>
    /// Its SyncToBackupMigration call returns a bool, and false is treated as a failed migration.
    /// </summary>
    private readonly ISyncToBackupMigrationHelper _syncToBackupMigrationHelper;
    private readonly IHealthMetricService _healthMetricService;
    private readonly IBusinessMetricService _businessMetricService;
    /// <summary>
    /// Used only to show the failure window after an unsuccessful migration.
    /// </summary>
    private readonly IDriveWindowService _driveWindowService;

    /// <summary>
    /// Page name attached to the dialog-opened business metric recorded in ExecuteAsync.
    /// </summary>
    private const string BusinessMetricPageName = "SyncToBackupMigrationBanner";
}
