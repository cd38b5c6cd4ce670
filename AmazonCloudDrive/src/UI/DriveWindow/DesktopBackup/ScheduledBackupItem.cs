/*
 * Holds the editable settings of one scheduled backup and raises property-change notifications as
 * they change: source path, destination, content filter, duplicate avoidance, conflict resolution
 * and interval. FromScheduleRecord copies a stored record into these properties and then clears
 * the four *Changed flags. After that, the setters compare each edit with that record to decide
 * which flags to raise. The photo and video selections are kept in step with ContentFilter through
 * UpdateContentFilter and UpdateSelection. The path-only constructor builds an item with no
 * record, no transfer state and no status view model.
 */
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Services.Schedules;
using JetBrains.Annotations;
using NullGuard;
using Serilog;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackup
{
    public sealed class ScheduledBackupItem : ReactiveLiteObject, IBackupItem
    {
        // Declarations
        private bool                                           _selected;
        private string                                         _name;
        private string                                         _path;
        private string                                         _destinationNodeId;
        private DesktopBackupLegacyViews.BackupItemInterval    _backupItemInterval;
        private ContentFilter                                  _contentFilter;
        private ConflictResolution                             _conflictResolution;
        private bool                                           _avoidDuplicates;
        private bool                                           _isExternal;
        private bool                                           _isVideosSelected;
        private bool                                           _isPhotosSelected;

        /// <summary>
        /// This is null for items built with the path-only constructor.
        /// </summary>
        [CanBeNull] private readonly IScheduledBackupTransferState _scheduledBackupTransferState;

        // Implementation
        public ScheduledBackupItem(
            [NotNull] IScheduleRecord                    scheduleRecord,
            [NotNull] IScheduledBackupTransferState      state,
            [NotNull] IAppStatus                         appStatus,
            [NotNull] IColdBootStatus                    coldBootStatus)
        {
            _scheduledBackupTransferState = state;
            // Set explicitly before FromScheduleRecord runs, so that the record's value is
            // compared against None.
            _conflictResolution = ConflictResolution.None;
            StatusViewModel = new ScheduledBackupItemStatusViewModel(state, appStatus, coldBootStatus);

            // This runs last so that the transfer state and the status view model already exist
            // when RefreshState is called on the state.
            FromScheduleRecord(scheduleRecord);
        }

        /// <summary>
        /// ScheduleRecord, State and StatusViewModel stay null here. Name is derived from the path
        /// with IsExternal still false.
        /// </summary>
        public ScheduledBackupItem([NotNull] string path)
        {
            Path = path;
        }

        [CanBeNull] public IBackupTransferState         State                       => this._scheduledBackupTransferState;
        [CanBeNull] public IScheduleRecord               ScheduleRecord              { get; private set; }
        public  string                           Name                        { get => this._name;             private   set => this.RaiseAndSetIfChanged(ref this._name, value); }
        public  bool                             Selected                    { get => this._selected;         set       => this.RaiseAndSetIfChanged(ref this._selected, value); }
        [CanBeNull] public string                ScheduleId                  => this.ScheduleRecord?.ScheduleId;
        public  BackupItemStatusViewModel        StatusViewModel             { get; }
        /// <summary>
        /// Identifies scheduled backup items.
        /// </summary>
        public  bool                             IsScheduledBackup           => true;

        public string Path
        {
            get => this._path;
            set
            {
                this.RaiseAndSetIfChanged(ref this._path, value);
                // Name is recomputed on every assignment, even when the path is unchanged.
                this.Name = this.GetNameFromPath();
            }
        }

        public string DestinationNodeId
        {
            get => this._destinationNodeId;
            set
            {
                this.RaiseAndSetIfChanged(ref this._destinationNodeId, value);
                // No record, or a record with a null destination, always gives false. For example,
                // with a record destination of "A", setting "B" gives true and setting "A" again
                // gives false.
                this.BackupDestinationChanged = this.ScheduleRecord?.DestinationNodeId != null
                                                && this.ScheduleRecord.DestinationNodeId != this._destinationNodeId;
            }
        }

        public DesktopBackupLegacyViews.BackupItemInterval Interval
        {
            get => this._backupItemInterval;
            set => this.RaiseAndSetIfChanged(ref this._backupItemInterval, value);
        }

        public bool IsPhotosSelected
        {
            get => this._isPhotosSelected;
            set
            {
                if (this._isPhotosSelected != value)
                {
                    this._isPhotosSelected = value;
                    // UpdateContentFilter runs before the notification. It may set ContentFilter,
                    // and ContentFilter in turn rewrites both selection fields through
                    // UpdateSelection.
                    this.UpdateContentFilter();
                    this.RaisePropertyChanged(nameof(this.IsPhotosSelected));
                }
            }
        }

        public bool IsVideosSelected
        {
            get => this._isVideosSelected;
            set
            {
                if (this._isVideosSelected != value)
                {
                    this._isVideosSelected = value;
                    this.UpdateContentFilter();
                    this.RaisePropertyChanged(nameof(this.IsVideosSelected));
                }
            }
        }

        public ContentFilter ContentFilter
        {
            get => this._contentFilter;
            set
            {
                if (this._contentFilter != value)
                {
                    this._contentFilter = value;
                    this.UpdateSelection();
                    this.RaisePropertyChanged(nameof(this.ContentFilter));
                }

                // Check if the new value represents a scope change
                if (value < this.ScheduleRecord?.ContentFilter)
                {
                    this.ContentFilterScopeChanged = true;
                }

                // Avoid duplicates does not apply if filter = Everything.
                if (value == ContentFilter.Everything)
                {
                    // This goes through the AvoidDuplicates setter, so AvoidDuplicatesChanged is
                    // recomputed as well.
                    this.AvoidDuplicates = false;
                }
            }
        }

        /// <summary>
        /// Keeps ContentFilter in step with the two selections. If both are cleared, they are
        /// restored from the current filter. For example, with filter Photos and Videos unticked,
        /// unticking Photos sets it back to true. That setter then re-enters this method and sets
        /// Photos again.
        /// </summary>
        private void UpdateContentFilter()
        {
            if (!this.IsPhotosSelected && !this.IsVideosSelected)
            {
                this.IsPhotosSelected = this.ContentFilter.HasFlag(ContentFilter.Photos);
                this.IsVideosSelected = this.ContentFilter.HasFlag(ContentFilter.Videos);
            }
            else
            {
                if (this.IsPhotosSelected && this.IsVideosSelected)
                {
                    this.ContentFilter = ContentFilter.PhotosAndVideo;
                }
                else if (this.IsPhotosSelected)
                {
                    this.ContentFilter = ContentFilter.Photos;
                }
                else if (this.IsVideosSelected)
                {
                    this.ContentFilter = ContentFilter.Videos;
                }
                else
                {
                    this.ContentFilter = ContentFilter.PhotosAndVideo;
                }
            }
        }


        private void UpdateSelection()
        {
            // The backing fields are written directly rather than through the properties, so
            // UpdateContentFilter is not re-entered from here.
            this._isPhotosSelected = this._contentFilter.HasFlag(ContentFilter.Photos);
            this._isVideosSelected = this._contentFilter.HasFlag(ContentFilter.Videos);
            this.RaisePropertyChanged(nameof(this.IsPhotosSelected));
            this.RaisePropertyChanged(nameof(this.IsVideosSelected));
        }

        public bool AvoidDuplicates
        {
            get => this._avoidDuplicates;
            set
            {
                this.RaiseAndSetIfChanged(ref this._avoidDuplicates, value);
                // This is true only when a record exists, the filter is not Everything, and the
                // value differs from whether the record deduplicates PhotosAndVideos. For example,
                // a record with None and a value of true raises the flag.
                this.AvoidDuplicatesChanged = this.ScheduleRecord != null
                                              && this.ContentFilter != ContentFilter.Everything
                                              && value != (this.ScheduleRecord.DeduplicateOptions == DeduplicateOptions.PhotosAndVideos);
            }
        }

        public ConflictResolution ConflictResolution {
            get => this._conflictResolution;
            set
            {
                // The comparison runs before the assignment because it needs the old value.
                // Because of |=, the flag stays raised even if the old value is restored later,
                // until FromScheduleRecord clears it.
                this.ConflictResolutionChanged |= value != this._conflictResolution;
                this.RaiseAndSetIfChanged(ref this._conflictResolution, value);
            }
        }

        public bool IsExternal
        {
            get => this._isExternal;
            set
            {
                this.RaiseAndSetIfChanged(ref this._isExternal, value);
                // The name depends on IsExternal, because an external drive root is named by its
                // drive display name.
                this.Name = this.GetNameFromPath();
            }
        }

        /// <summary>
        /// Raised if the user updates the destination folder for an existing schedule.
        /// (It is a highly-visible setting, and extra-careful handling is required to inform users about the potential consequences of changing it.)
        /// </summary>
        public bool BackupDestinationChanged { get; private set; }
        /// <summary>
        /// Raised if the user ups the scope of content included in a backup.
        /// (It is a setting users are likely to forget about and not recall that they changed the scope of content.
        ///  Extra-careful handling is required to inform users about the potential consequences of changing it.)
        /// </summary>
        public bool ContentFilterScopeChanged { get; private set; }
        /// <summary>
        /// Raised if the user changes Avoid Duplicates for an existing schedule.
        /// </summary>
        public bool AvoidDuplicatesChanged { get; private set; }
        public bool ConflictResolutionChanged { get; private set; }

        /// <summary>
        /// Loads every setting from the record and then clears the change flags. ScheduleRecord is
        /// assigned first so that the setters' comparisons use this record. ContentFilter is set
        /// before AvoidDuplicates, so the record's dedupe option wins even after an Everything
        /// filter has forced the value off.
        /// </summary>
        public void FromScheduleRecord([NotNull] IScheduleRecord record)
        {
            this.ScheduleRecord        = record;
            this.Path                  = record.LocalPath;
            this.DestinationNodeId     = record.DestinationNodeId;
            this.ContentFilter         = record.ContentFilter;
            this.ConflictResolution    = record.ConflictResolution;
            this.AvoidDuplicates       = record.DeduplicateOptions == DeduplicateOptions.PhotosAndVideos;
            this.Interval              = new DesktopBackupLegacyViews.BackupItemInterval(record);
            this.Interval.SetContext(record);
            this.IsExternal            = !string.IsNullOrWhiteSpace(record.DriveIdentifier);
            // Refreshes the transfer state from the record with no scan requested. This is skipped
            // for path-only items.
            this._scheduledBackupTransferState?.RefreshState(record, ScanRequestState.NotRequested);

            // Warnings for the user don't apply after having loaded the record.
            this.AvoidDuplicatesChanged = false;
            this.BackupDestinationChanged = false;
            this.ContentFilterScopeChanged = false;
            this.ConflictResolutionChanged = false;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Each call is null-conditional because the path-only constructor leaves these
                // members null. The item also disposes the transfer state it was given.
                this.StatusViewModel?.Dispose();
                this.State?.Dispose();
                this.Interval?.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
