/*
 * Backs the dialog shown when files in one backup schedule have name conflicts. The text
 * properties pick singular or plural resource strings from the conflict count and fill in the
 * schedule folder's name. Each of the three button handlers records a health metric and a business
 * metric, then calls ApplyResolution. ApplyResolution can save the choice on the schedule record,
 * resolves the pending conflicts in the manual upload database, sets ActionSelected and raises
 * OnClose. A view closes the dialog from that event and can read ActionSelected.
 */
using System;
using System.IO;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveBackupTab
{
    public class FileNameConflictViewModel : ReactiveLiteObject
    {
        private readonly IScheduleRecord _scheduleRecord;
        private readonly int _fileNameConflictCount;
        private readonly ISchedulesManager _schedulesManager;
        private readonly IHealthMetricService _healthMetricService;
        private readonly IManualUploadDatabase _manualUploadDatabase;
        private const string BusinessMetricPageName = "NameConflictModal";
        /// <summary>
        /// Backing field for the "do not ask again" checkbox; ApplyResolution reads it to decide
        /// whether the choice is saved on the schedule.
        /// </summary>
        private bool _doNotAskAgainChecked;
        private readonly string _scheduleName;

        /// <summary>
        /// Every dependency except the count is null-checked. The count is stored as given and is
        /// only compared against 1 by the text properties.
        /// </summary>
        public FileNameConflictViewModel(
            IScheduleRecord scheduleRecord,
            int fileNameConflictCount,
            ISchedulesManager schedulesManager,
            IHealthMetricService healthMetricService,
            IManualUploadDatabase manualUploadDatabase)
        {
            if (scheduleRecord == null)
            {
                throw new ArgumentNullException(nameof(scheduleRecord), "[NullGuard] scheduleRecord is null.");
            }
            if (schedulesManager == null)
            {
                throw new ArgumentNullException(nameof(schedulesManager), "[NullGuard] schedulesManager is null.");
            }
            if (healthMetricService == null)
            {
                throw new ArgumentNullException(nameof(healthMetricService), "[NullGuard] healthMetricService is null.");
            }
            if (manualUploadDatabase == null)
            {
                throw new ArgumentNullException(nameof(manualUploadDatabase), "[NullGuard] manualUploadDatabase is null.");
            }
            this._scheduleRecord = scheduleRecord;
            this._fileNameConflictCount = fileNameConflictCount;
            this._schedulesManager = schedulesManager;
            this._healthMetricService = healthMetricService;
            this._manualUploadDatabase = manualUploadDatabase;
            // DirectoryInfo.Name yields the last path segment, so a LocalPath of
            // "/Volumes/Backup/Photos" gives "Photos".
            this._scheduleName = new DirectoryInfo(this._scheduleRecord.LocalPath).Name;
        }

        /// <summary>
        /// A count of 1 or less, including 0 or a negative value, uses the singular string; 2 or
        /// more uses the plural. Both strings get the count and the schedule folder name.
        /// </summary>
        public string TitleText => (this._fileNameConflictCount <= 1) ? string.Format(Strings.clouddrive_desktop_filenameconflict_overlayview_title, this._fileNameConflictCount, this._scheduleName) : string.Format(Strings.clouddrive_desktop_filenameconflict_overlayview_title_plural, this._fileNameConflictCount, this._scheduleName);

        /// <summary>
        /// Uses the same singular/plural split as TitleText, but only the count is formatted in.
        /// </summary>
        public string BodyText => (this._fileNameConflictCount <= 1) ? string.Format(Strings.clouddrive_desktop_filenameconflict_overlayview_body, this._fileNameConflictCount) : string.Format(Strings.clouddrive_desktop_filenameconflict_overlayview_body_plural, this._fileNameConflictCount);

        public string SaveAsNewFileButtonText => (this._fileNameConflictCount <= 1) ? Strings.clouddrive_desktop_filenameconflict_overlayview_saveasnew_button_text : Strings.clouddrive_desktop_filenameconflict_overlayview_saveasnew_button_text_plural;

        public string IgnoreButtonText => Strings.clouddrive_desktop_filenameconflict_overlayview_ignore_button_text;

        public string ReplaceButtonText => Strings.clouddrive_desktop_filenameconflict_overlayview_replace_button_text;

        /// <summary>
        /// The schedule folder name is formatted into the checkbox label.
        /// </summary>
        public string DoNotAskAgainCheckboxText => string.Format(Strings.clouddrive_desktop_filenameconflict_overlayview_donotaskagain_checkbox_text, this._scheduleName);

        public bool DoNotAskAgainChecked
        {
            get
            {
                return _doNotAskAgainChecked;
            }
            set
            {
                // RaiseAndSetIfChanged only raises a change notification when the value actually
                // differs.
                this.RaiseAndSetIfChanged(ref _doNotAskAgainChecked, value, "DoNotAskAgainChecked");
            }
        }

        /// <summary>
        /// Stays false until a button handler reaches ApplyResolution, so readers can tell whether
        /// a resolution was applied before the dialog closed.
        /// </summary>
        public bool ActionSelected { get; private set; }

        public event EventHandler OnClose;

        /// <summary>
        /// Each button handler records its own health and business metric before sharing
        /// ApplyResolution with the other two.
        /// </summary>
        public void SaveAsNewFileButtonClick()
        {
            this._healthMetricService.AddHealthMetric(HealthMetrics.NameConflictModal.SaveAsNew, 1L, null, Serilog.Events.LogEventLevel.Information, null);
            App.AddBusinessMetric(BusinessMetrics.SaveAsNew, 1L, null, "NameConflictModal", null, Serilog.Events.LogEventLevel.Information);
            this.ApplyResolution(ConflictResolution.SaveAsNew);
        }

        public void IgnoreButtonClick()
        {
            this._healthMetricService.AddHealthMetric(HealthMetrics.NameConflictModal.Ignore, 1L, null, Serilog.Events.LogEventLevel.Information, null);
            App.AddBusinessMetric(BusinessMetrics.Ignore, 1L, null, "NameConflictModal", null, Serilog.Events.LogEventLevel.Information);
            this.ApplyResolution(ConflictResolution.Ignore);
        }

        public void ReplaceButtonClick()
        {
            this._healthMetricService.AddHealthMetric(HealthMetrics.NameConflictModal.Replace, 1L, null, Serilog.Events.LogEventLevel.Information, null);
            App.AddBusinessMetric(BusinessMetrics.Replace, 1L, null, "NameConflictModal", null, Serilog.Events.LogEventLevel.Information);
            this.ApplyResolution(ConflictResolution.Replace);
        }

        /// <summary>
        /// Saves the choice on the schedule first (only when the checkbox is ticked), then resolves
        /// the current conflicts. ActionSelected is set before OnClose is raised so that handlers
        /// already see it.
        /// </summary>
        private void ApplyResolution(ConflictResolution conflictResolution)
        {
            if (this.DoNotAskAgainChecked)
            {
                // The record is looked up again by id and cast to the mutable interface, because
                // only that interface can take the new ConflictResolution.
                IMutableScheduleRecord scheduleRecordById = (IMutableScheduleRecord)this._schedulesManager.GetScheduleRecordById(this._scheduleRecord.ScheduleId);
                scheduleRecordById.ConflictResolution = conflictResolution;
                this._schedulesManager.SaveScheduleRecord(scheduleRecordById, ScheduleError.None);
                App.AddBusinessMetric(BusinessMetrics.DoNotAskAgain, 1L, null, "NameConflictModal", null, Serilog.Events.LogEventLevel.Information);
            }
            // Recorded on every resolution as 1 when the box is ticked and 0 when it is not.
            this._healthMetricService.AddHealthMetric(HealthMetrics.NameConflictModal.DoNotAskAgain, this.DoNotAskAgainChecked ? 1L : 0L, null, Serilog.Events.LogEventLevel.Information, null);
            // The returned count of resolved conflicts is logged with the resolution as a pivot.
            int resolvedCount = this._manualUploadDatabase.ResolveNameConflictsForSchedule(this._scheduleRecord.ScheduleId, conflictResolution);
            this._healthMetricService.AddHealthMetricWithPivot(HealthMetrics.NameConflictError.Resolved, conflictResolution, resolvedCount, null, Serilog.Events.LogEventLevel.Information, null);
            this.ActionSelected = true;
            this.CloseView();
        }

        private void CloseView()
        {
            // OnClose is only raised when something has subscribed to it.
            if (this.OnClose != null)
            {
                this.OnClose(this, EventArgs.Empty);
            }
        }
    }
}
