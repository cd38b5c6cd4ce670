/*
 * Holds a snapshot of a scheduled backup item's chosen content filter, interval option and
 * duplicate-avoidance flag, plus flags marking which of its settings changed. The constructor
 * reads every value from the item once, and the struct keeps no reference to the item, so later
 * edits to the item do not show up here. Because it is a struct, default(BackupItemInfo) still
 * exists without this constructor and has every flag false.
 */
using System;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    /// <summary>
    /// User Interface selected Data value object for UI elements
    /// </summary>
    public struct BackupItemInfo
    {
        /// <summary>
        /// Initialises BackupItemInfo
        /// </summary>
        /// <param name="scheduleItem">A backup scheduling item property for filter and interval</param>
        public BackupItemInfo(ScheduledBackupItem scheduleItem)
        {
            // A null item throws here rather than failing on the first property read below.
            if (scheduleItem == null)
                throw new ArgumentNullException(nameof(scheduleItem));

            ContentFilterSelected = scheduleItem.ContentFilter;
            // Interval is read twice, once for the chosen option and once for its change flag, so
            // it must not be null.
            IntervalOptionSelected = scheduleItem.Interval.Option;
            AvoidDuplicates = scheduleItem.AvoidDuplicates;

            // Each change flag is copied on its own from the item's change tracking, so any mix of
            // them can be true at once.
            DestinationChanged = scheduleItem.BackupDestinationChanged;
            ContentFilterChanged = scheduleItem.ContentFilterScopeChanged;
            IntervalOptionChanged = scheduleItem.Interval.IntervalOptionDidChange;
            AvoidDuplicatesOptionChanged = scheduleItem.AvoidDuplicatesChanged;
            ConflictResolutionChanged = scheduleItem.ConflictResolutionChanged;
        }

        ///<summary><refdoc src="AddBackupItemInfo.ContentFilterSelected"/></summary>
        public ContentFilter ContentFilterSelected { get; set; }
        ///<summary><refdoc src="AddBackupItemInfo.IntervalOptionSelected"/></summary>
        public IntervalOption IntervalOptionSelected { get; set; }
        /// <summary><refdoc src="AddBackupItemInfo.AvoidDuplicates"/></summary>
        public bool AvoidDuplicates { get; set; }
        ///<summary><refdoc src="AddBackupItemInfo.DestinationChanged"/></summary>
        public bool DestinationChanged { get; set; }
        ///<summary><refdoc src="AddBackupItemInfo.ContentFilterChanged"/></summary>
        public bool ContentFilterChanged { get; set; }
        ///<summary><refdoc src="AddBackupItemInfo.IntervalOptionChanged"/></summary>
        public bool IntervalOptionChanged { get; set; }
        ///<summary><refdoc src="AddBackupItemInfo.AvoidDuplicatesOption"/></summary>
        public bool AvoidDuplicatesOptionChanged { get; set; }
        ///<summary><refdoc src="AddBackupItemInfo.ConflictResolutionChanged"/></summary>
        public bool ConflictResolutionChanged { get; set; }
    }
}
