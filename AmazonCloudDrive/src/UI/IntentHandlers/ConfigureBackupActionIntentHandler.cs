/*
 * Applies or discards edits made in the backup configuration window. ExecuteAsync is debounced
 * through a static lock and a 200 ms delay. For Apply or ApplyAndClose it snapshots what changed,
 * saves the schedule record, closes the window if asked and calls SaveSchedule; Close only closes
 * the window and reloads the item from its stored record. SaveSchedule uses the changed settings
 * to decide which pending work to cancel, suspend, delete or reset, possibly asking the user
 * whether to upload now. It then registers a file watcher, records metrics and requests a quick
 * scan for an unpaused schedule.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Interlock = Amazon.CloudDrive.Infrastructure.Interlock;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class ConfigureBackupActionIntentHandler : AsyncIntentEventHandler<ConfigureBackupActionIntent>
    {
        [AllowNull]
        private readonly IBackupConfigurationWindowService _backupConfigurationWindowService;

        [AllowNull]
        private readonly IManualUploadDatabase _manualUploadDatabase;

        [AllowNull]
        private readonly ISchedulesManager _schedulesManager;

        [AllowNull]
        private readonly IEnumerationService _enumerationService;

        [AllowNull]
        private readonly IBackupScannerService _backupScannerService;

        [AllowNull]
        private readonly IBackupWatcherService _backupWatcherService;
  
        [AllowNull]
        private readonly IDriveWindowService _driveWindowService;

        [AllowNull]
        private readonly IWorkersStateMachine _wsm;

        [AllowNull]
        private readonly ILogger _logger;

        /// <summary>
        /// Each dependency is checked by hand; a null argument throws ArgumentNullException naming
        /// that parameter.
        /// </summary>
        public ConfigureBackupActionIntentHandler([AllowNull] IBackupConfigurationWindowService backupConfigurationWindowService, [AllowNull] IManualUploadDatabase manualUploadDatabase, [AllowNull] ISchedulesManager schedulesManager, [AllowNull] IEnumerationService enumerationService, [AllowNull] IBackupScannerService backupScannerService, [AllowNull] IBackupWatcherService backupWatcherService, [AllowNull] IDriveWindowService driveWindowService, [AllowNull] IWorkersStateMachine wsm, [AllowNull] ILogger logger)
        {
            _backupConfigurationWindowService = backupConfigurationWindowService ??
                    throw new ArgumentNullException(nameof(backupConfigurationWindowService));
            _manualUploadDatabase = manualUploadDatabase ?? throw new ArgumentNullException(nameof(manualUploadDatabase));
            _schedulesManager = schedulesManager ?? throw new ArgumentNullException(nameof(schedulesManager));
            _enumerationService = enumerationService ?? throw new ArgumentNullException(nameof(enumerationService));
            _backupScannerService = backupScannerService ?? throw new ArgumentNullException(nameof(backupScannerService));
            _backupWatcherService = backupWatcherService ?? throw new ArgumentNullException(nameof(backupWatcherService));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));
            _driveWindowService = driveWindowService ?? throw new ArgumentNullException(nameof(driveWindowService));
            _wsm = wsm ?? throw new ArgumentNullException(nameof(wsm));
        }

        protected override async Task ExecuteAsync(ConfigureBackupActionIntent value)
        {

            // The lock is a static field, so it is shared by every instance of this handler. A
            // call arriving while another call holds it returns here, before the try, so it never
            // releases a lock it did not take.
            if (!Interlock.TryLock(ref _debounceLock))
            {
                return;  // Let earlier invocation finish
            }
            try
            {
                // The delay runs while the lock is held, so any further invocation during these
                // 200 ms, or during the remaining work, is dropped rather than queued.
                await Task.Delay(DebounceDelay);  // Prevent massive numbers of invocations from external mouse springs
                var backupItem = value.BackupConfigurationViewModel.BackupItem;
                if (backupItem == null)
                {
                    // With no item the method returns without closing the window; the finally
                    // block still releases the lock.
                    return;
                }
                string backupConfigurationMode = value.BackupConfigurationViewModel.BackupConfigurationMode.ToString();
                IScheduleRecord? scheduleRecord;
                switch (value.CloseActionType)
                {
                    case CloseAction.Apply:
                    case CloseAction.ApplyAndClose:
                      // The BackupItemInfo is built from the item before the record is saved, and
                      // SaveSchedule later reads its changed flags and selected values to decide
                      // what to clean up.
                      var backupItemInfo = new BackupItemInfo(backupItem);
                        scheduleRecord = backupItem.ToScheduleRecord();
                        // If saving fails, a warning dialog is shown and the method returns. The
                        // window stays open, no rescheduling happens, no Save metric is recorded
                        // and the item is not reloaded.
                        if(!_schedulesManager.SaveScheduleRecord(scheduleRecord, Database.ScheduleError.None) )
                        {
                            await _backupConfigurationWindowService.ShowModalDialog((ds) => ds.ShowWarning(Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_unabletosavetitle,Strings.clouddrive_desktop_statuswindow_scheduleconfiguration_unabletosaveextra)).ConfigureAwait(false);
                            return;
                        }    

                        // For Apply and Close, the window closes before the slower rescheduling work, so the user does
                        // not wait on enumeration cancellation or uploader interruption.
                        if (value.CloseActionType == CloseAction.ApplyAndClose)
                        {
                            _backupConfigurationWindowService.Close();
                        }
                        // SaveSchedule is awaited after the optional close, so with plain Apply
                        // the window stays open until the rescheduling finishes.
                        await SaveSchedule(scheduleRecord, backupItemInfo).ConfigureAwait(false);

                        App.AddBusinessMetric(BusinessMetrics.BackupConfig, 1, "Save", backupConfigurationMode);
                        break;
                    case CloseAction.Close:
                        _backupConfigurationWindowService.Close();
                        // Close saves nothing; the item is later reloaded from its ScheduleRecord
                        // property instead of from a record built from its current state.
                        scheduleRecord = backupItem.ScheduleRecord;
                        App.AddBusinessMetric(BusinessMetrics.BackupConfig, 1, "Cancel", backupConfigurationMode);
                        break;
                    default:
                        // Any other close action throws here; the catch logs and rethrows it, and
                        // the finally releases the lock.
                        throw new ArgumentOutOfRangeException($"Unknown CloseActionType '{value.CloseActionType}'");
                }
                // For the save paths the item is reloaded from the record just saved; a null
                // record skips the reload.
                if (scheduleRecord != null)
                {
                    backupItem.FromScheduleRecord(scheduleRecord);
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "Error in ConfigureBackupActionIntentHandler");
                throw;
            }
            finally
            {
                // Unlocking in finally keeps the handler usable after an exception or an early
                // return inside the try.
                Interlock.Unlock(ref _debounceLock);
            }
            return;
        }

        /// <summary>
        /// Runs only after the record has been saved successfully. shouldDeferUploads starts as
        /// true for any interval other than Immediate or Never, and as false for those two; the
        /// interval branch below can override it.
        /// </summary>
        private async Task SaveSchedule(IScheduleRecord record, BackupItemInfo backupItemInfo)
        {
            bool shouldDeferUploads = backupItemInfo.IntervalOptionSelected == IntervalOption.Immediate || backupItemInfo.IntervalOptionSelected == IntervalOption.Never;
            shouldDeferUploads = !shouldDeferUploads;

            // If none of these five settings changed, nothing is cancelled, suspended or deleted.
            // The watcher, metrics and scan steps below still run.
            bool optionChanged = backupItemInfo.DestinationChanged || backupItemInfo.IntervalOptionChanged || backupItemInfo.ContentFilterChanged || backupItemInfo.AvoidDuplicatesOptionChanged || backupItemInfo.ConflictResolutionChanged;
            if (optionChanged)
            {
                // Enumeration is cancelled and uploads are suspended before any table is modified.
                // The suspend runs inside Interrupt while the BackupUploaderWorker is paused.
                await _enumerationService.CancelScheduleEnumeration(record).ConfigureAwait(false);
                await _wsm.Interrupt<BackupUploaderWorker>(PauseSource.UserPaused, () =>
                {

                    _manualUploadDatabase.SuspendUploadsForSchedule(record.ScheduleId);

                }).ConfigureAwait(false);

                // A new destination clears the schedule's backup and upload rows and skips the
                // deferred-upload reset below; shouldDeferUploads keeps its default.
                if (backupItemInfo.DestinationChanged)
                {
                    _manualUploadDatabase.CleanupBackupAndUploadsTableForSchedule(record.ScheduleId);
                }
                else
                {
                    // A content filter or duplicate-avoidance change deletes pending and errored
                    // uploads. When either of these changed, a simultaneous interval change gets
                    // no dialog, and shouldDeferUploads keeps its default.
                    if (backupItemInfo.ContentFilterChanged || (backupItemInfo.AvoidDuplicatesOptionChanged))
                    {
                        _manualUploadDatabase.DeletePendingAndErroredUploadsForSchedule(record.ScheduleId);
                    }
                    else if (backupItemInfo.IntervalOptionChanged)
                    {
                        var optionIsImmediate = backupItemInfo.IntervalOptionSelected == IntervalOption.Immediate;

                        // Only a timed interval (neither Immediate nor Never) with the drive
                        // window open prompts the user; otherwise Immediate means upload now and
                        // Never means defer.
                        if (backupItemInfo.IntervalOptionSelected != IntervalOption.Immediate && backupItemInfo.IntervalOptionSelected != IntervalOption.Never && _driveWindowService.IsOpen)
                        {
                            // A null next upload time falls back to now. The time uses the
                            // invariant culture, so 14:30 shows as "02:30 PM", while the "MMM d"
                            // date uses the current culture.
                            DateTimeOffset nextUploadTimeValue = record.GetNextUploadTime(DateTimeOffset.Now) ?? DateTimeOffset.Now;
                            string nextUploadTimeMessage = string.Format(Strings.clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogmessage_nextuploadtime, nextUploadTimeValue.ToString("hh:mm tt", CultureInfo.InvariantCulture), nextUploadTimeValue.ToString("MMM d"));
                            string confirmationMessage = Strings.clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogmessage_confirmation;

                            var dialogResult = await _driveWindowService.ShowModalDialog((ds) => ds.ShowModalDialog(
                                Strings.clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogtitle,
                                nextUploadTimeMessage + Environment.NewLine + confirmationMessage,
                                Strings.clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogbutton_uploadimmediately,
                                Strings.clouddrive_desktop_backupconfiguration_backupintervalchanged_dialogbutton_uploadlater)).ConfigureAwait(false);
                            // The positive button turns deferral off for this change only; the
                            // saved interval is not altered.
                            optionIsImmediate = dialogResult == DialogResult.PositiveActionClicked;
                        }
                        // Worked cases: Immediate gives false, so deferred uploads are reset.
                        // Never gives true, overriding its default of false. A timed interval with
                        // the window closed, or with the user choosing later, gives true.
                        shouldDeferUploads = !optionIsImmediate;
                    }

                    // Reached for filter, duplicate or interval changes, never for a destination
                    // change.
                    if (!shouldDeferUploads)
                    {
                        _manualUploadDatabase.ResetDeferredUploadsForSchedule(record.ScheduleId);
                    }
                }
            }
            // The watcher is added on every save of an unpaused schedule, whether or not a setting
            // changed.
            if (!record.IsPaused)
            {
                _backupWatcherService.AddFileSystemWatcherForPath(record.LocalPath);
            }

            // Record Metrics
            App.AddHealthMetric(HealthMetrics.Schedules.DeduplicationSelected, backupItemInfo.AvoidDuplicates != false ? 1 : 0);
            // The selected filter and interval are recorded as metric dimensions on every save.
            // The deduplication metrics count any AvoidDuplicates value other than false as 1.
            App.AddHealthMetricWithDimensions(backupItemInfo.ContentFilterSelected, 1, null);
            App.AddHealthMetricWithDimensions(backupItemInfo.IntervalOptionSelected, 1, null);
            // SettingsChanged marks a save that changed at least one of the five tracked settings;
            // SettingsSet marks a save that changed none.
            App.AddHealthMetric((optionChanged ? HealthMetrics.CXSimplification.SettingsChanged : HealthMetrics.CXSimplification.SettingsSet), 1, null);
            App.AddBusinessMetric(BusinessMetrics.BackupIntervalSelected, 1, backupItemInfo.IntervalOptionSelected.ToString());
            App.AddBusinessMetric(BusinessMetrics.BackupDeduplicationSelected, backupItemInfo.AvoidDuplicates != false ? 1 : 0);
            App.AddBusinessMetric(BusinessMetrics.FileTypeSelected, 1, backupItemInfo.ContentFilterSelected.ToString());

            // The conflict resolution metric is recorded only when that setting changed, using the
            // value from the saved record.
            if (backupItemInfo.ConflictResolutionChanged)
            {
                RecordConflictResolutionChangedMetric(record.ConflictResolution);
            }

            // A paused schedule gets no scan here and, by the check above, no watcher.
            if (record.IsPaused)
            {
                return;
            }

            // The forced quick scan carries the deferral decision made above. For example, after a
            // destination change on a timed interval, DeferUploads is true.
            _backupScannerService.RequestScan(new BackupScanRequest(record, BackupScanType.QuickScan){DeferUploads = shouldDeferUploads, ForceScan = true});


        }

        /// <summary>
        /// Maps the resolution to a health dimension and a business metric. Ignore, Replace and
        /// SaveAsNew each map to their own pair; any other value maps to AskAgain, which is also
        /// the initial value.
        /// </summary>
        private void RecordConflictResolutionChangedMetric(ConflictResolution resolution)
        {
            HealthMetrics.SchedulesConflictResolutionToggle healthDimension = HealthMetrics.SchedulesConflictResolutionToggle.AskAgain;
            BusinessMetrics businessMetric = BusinessMetrics.AskAgain;
            switch (resolution)
            {
                case ConflictResolution.Ignore:
                    healthDimension = HealthMetrics.SchedulesConflictResolutionToggle.Ignore;
                    businessMetric = BusinessMetrics.Ignore;
                    break;
                case ConflictResolution.Replace:
                    healthDimension = HealthMetrics.SchedulesConflictResolutionToggle.Replace;
                    businessMetric = BusinessMetrics.Replace;
                    break;
                case ConflictResolution.SaveAsNew:
                    healthDimension = HealthMetrics.SchedulesConflictResolutionToggle.SaveAsNew;
                    businessMetric = BusinessMetrics.SaveAsNew;
                    break;
                default:
                    healthDimension = HealthMetrics.SchedulesConflictResolutionToggle.AskAgain;
                    businessMetric = BusinessMetrics.AskAgain;
                    break;
            }
            App.AddHealthMetric(healthDimension, 1, null);
            App.AddBusinessMetric(businessMetric, 1, null, "NameConflictToggle");
        }

        // Prevent massive numbers of invocations from external mouse springs
        private static long _debounceLock;
        /// <summary>
        /// Every accepted invocation waits this long while holding the lock, before it reads the
        /// view model.
        /// </summary>
        private static readonly TimeSpan DebounceDelay = TimeSpan.FromMilliseconds(200);
  
    }
}
