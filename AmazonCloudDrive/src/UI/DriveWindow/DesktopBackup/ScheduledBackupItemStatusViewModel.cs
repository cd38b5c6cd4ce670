/*
 * Keeps one scheduled-backup row of the backup status window up to date: a status line with an
 * alert level, the pause/resume toggle, the "scan now" menu item and a "last updated" label. The
 * constructor subscribes to the schedule's transfer state and to the global worker state. Pause
 * changes go through OnStateChanged into InternalOnStateChanged, whose ordered switch picks the
 * status to show. Each new enumeration time reruns InitializeLastUpdatedField, which reads an
 * experiment treatment and takes either the classic path or the CX path. Each path sets the label
 * once and restarts a self-rescheduling timer that rewrites the relative time. Dispose tears down
 * the timer and both subscription holders.
 */
namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackup
{
    using System;
    using System.Globalization;
    using System.Reactive.Disposables;
    using System.Reactive.Linq;

    using Infrastructure;
    using Infrastructure.State.Transfer;
    using Infrastructure.State.Workers;

    using Database;

    using Helpers;


    using ReactiveUI;

    using Resources;

    using Services;
    using Services.Schedules;
    using Services.Weblab;

    using Splat;
    using Amazon.CloudDrive.Helpers;

    public sealed class ScheduledBackupItemStatusViewModel : BackupItemStatusViewModel
    {
        #region Private Fields

        /// <summary>
        /// Holds the LastEnumerationTime subscription; it lives outside _scope and is disposed on
        /// its own in Dispose.
        /// </summary>
        private readonly IDisposable _otherStateChangedSubscriptions;
        private readonly IScheduledBackupTransferState _scheduledBackupTransferState;
        private string _lastUpdatedTextString;
        private string _lastUpdatedTextTooltip;
        private bool _shouldShowLastUpdatedText;
        /// <summary>
        /// Owns the pause and global-state subscription; Dispose disposes it and then sets the
        /// field to null.
        /// </summary>
        private CompositeDisposable _scope;
        /// <summary>
        /// The running refresh timer for the label text; each restart disposes the previous one
        /// first, so one item keeps at most one timer.
        /// </summary>
        private IDisposable _lastUpdatedTextRefreshSubscription;
        /// <summary>
        /// Chooses the CX path for the label; it is re-read from the remote experiment on every
        /// InitializeLastUpdatedField call, so a later enumeration can switch paths.
        /// </summary>
        private bool _enableCXUploadSimplification;
        /// <summary>
        /// Three minutes; only the CX path uses it, hiding the label until the last enumeration is
        /// at least this old.
        /// </summary>
        private const int MinTimeToShowLastUpdatedTextInSeconds = 180;

        #endregion // Private Fields

        /// <summary>
        /// The state is passed to the base and also kept as the typed field, so the label code can
        /// read LastEnumerationTime without a cast.
        /// </summary>
        public ScheduledBackupItemStatusViewModel(IScheduledBackupTransferState state, IAppStatus appStatus, IColdBootStatus coldBootStatus)
            : base(state, coldBootStatus, appStatus)
        {
            this._scheduledBackupTransferState = state;
            this._scope = new CompositeDisposable();
            // The "last updated" label is set again after each enumeration of the folder.
            this._otherStateChangedSubscriptions = state.ObservableForPropertyValue(x => x.LastEnumerationTime)
                .Subscribe(_ => this.InitializeLastUpdatedField());
            // A pause or resume of this schedule (its record's paused flag, refreshed into the
            // state) or of all workers changes the row's text, pause button and menu at once.
            state.ObservableForPropertyValue(x => x.Paused).ToUnit()
                .Merge(this.WorkersStateMachine.ObservableForPropertyValue(x => x.GlobalState).ToUnit())
                .Skip(2)
                .Subscribe(_ => this.OnStateChanged(state))
                .WithScope(this._scope);
            // The first label and status are set directly here; the merged pause stream drops its
            // first two notifications, so without these calls the row would stay empty until a
            // later change.
            this.InitializeLastUpdatedField();
            this.OnStateChanged(state);
        }

        #region Private Properties and Methods

        /// <summary>
        /// Bound label text; the private setter raises a change notification only when the value
        /// differs.
        /// </summary>
        public string LastUpdatedTextString
        {
            get
            {
                return this._lastUpdatedTextString;
            }
            private set
            {
                this.RaiseAndSetIfChanged(ref this._lastUpdatedTextString, value);
            }
        }

        /// <summary>
        /// Only the classic path sets the tooltip, to the enumeration time in the current culture;
        /// the CX path leaves whatever value it last had.
        /// </summary>
        public string LastUpdatedTextTooltip
        {
            get
            {
                return this._lastUpdatedTextTooltip;
            }
            private set
            {
                this.RaiseAndSetIfChanged(ref this._lastUpdatedTextTooltip, value);
            }
        }

        /// <summary>
        /// Classic path: true once any enumeration happened. CX path: it also needs 180 seconds
        /// since that enumeration and is re-evaluated at each timer step.
        /// </summary>
        public bool ShouldShowLastUpdatedText
        {
            get
            {
                return this._shouldShowLastUpdatedText;
            }

            private set
            {
                this.RaiseAndSetIfChanged(ref this._shouldShowLastUpdatedText, value);
            }
        }

        /// <summary>
        /// Receives the general backup state type; a scheduled row accepts only
        /// IScheduledBackupTransferState and throws ArgumentException for any other type.
        /// </summary>
        protected override void OnStateChanged(IBackupTransferState state)
        {
            if (!(state is IScheduledBackupTransferState scheduledBackupTransferState))
            {
                throw new ArgumentException("Incorrect transfer state type wired for scheduled-backup item");
            }

            this.InternalOnStateChanged(scheduledBackupTransferState);
        }

        /// <summary>
        /// The flag becomes true only when the treatment for the EnableCXUploadSimplification
        /// setting is exactly "T1"; any other treatment keeps the classic path.
        /// </summary>
        private void SetEnableCxUploadSimplification()
        {
            var experimentHelper = App.DependencyLocator.GetService<IRemoteExperimentHelper>();
            var settings = App.Settings;
            this._enableCXUploadSimplification = experimentHelper.GetTreatment(settings.EnableCXUploadSimplification) == "T1";
        }

        private void InternalOnStateChanged(IScheduledBackupTransferState scheduledBackupTransferState)
        {
            // A global worker pause counts like this schedule's own pause, so pausing all workers
            // also turns this row's button into resume.
            bool isPaused = this.WorkersStateMachine.GlobalState.HasFlag(AggregatedWorkerState.Paused) || scheduledBackupTransferState.Paused;
            // The item offers pause while it runs and resume while it is paused.
            this.TogglePauseButton(!isPaused);
            // "Scan now" is offered on a running schedule that is not scanning or uploading.
            this.EnableMenuItem(!isPaused && !scheduledBackupTransferState.State.HasFlag(AggregatedTransferState.InProgress)
                                && scheduledBackupTransferState.State != AggregatedTransferState.Preparing);
            // A null ColdBootStatus makes both comparisons false, so initialScan is false and
            // in-progress states show as uploading.
            bool initialScan = this.ColdBootStatus?.ColdBootState == ColdBootState.Unknown || this.ColdBootStatus?.ColdBootState == ColdBootState.InProgress;

            // Case order decides priority: a schedule error beats pause, pause beats every
            // transfer state, and the initial-scan waiting text beats plain uploading. A State
            // value that no case matches leaves the previous text in place.
            switch (scheduledBackupTransferState)
            {
                case { Error: var error } when error != ScheduleError.None:
                    this.Update(error);
                    break;
                // When the schedule is paused with failures, the error count stays visible under
                // the paused header. A FailedCount of 1 picks the singular format; 0 or 3 picks
                // the plural one.
                case { State: var transferState }when isPaused && transferState.HasFlag(AggregatedTransferState.Failed):
                    this.Update(
                        Strings.clouddrive_desktop_statuswindow_scheduletab_paused,
                        string.Format(
                            scheduledBackupTransferState.Stats.FailedCount == 1
                                ? Strings.clouddrive_desktop_singular_errorsformat
                                : Strings.clouddrive_desktop_plural_errorsformat,
                            scheduledBackupTransferState.Stats.FailedCount));
                    break;
                case { } when isPaused:
                    this.Update(Strings.clouddrive_desktop_statuswindow_scheduletab_paused);
                    break;
                // During the cold-boot scan, Unknown also shows as waiting, so while initialScan
                // holds it never reaches the empty-text Unknown case below.
                case { State: AggregatedTransferState.InProgress or AggregatedTransferState.InProgressWithFailures or AggregatedTransferState.Unknown } when initialScan:
                    this.Update(
                        Strings.clouddrive_desktop_statuswindow_statuswaiting,
                        null,
                        BackupStatusAlertLevel.Info,
                        Strings.clouddrive_desktop_statuswindow_statuswaiting_upload_tooltip);
                    break;
                case { State: AggregatedTransferState.Completed }:
                    this.Update(Strings.clouddrive_desktop_statuspopup_backupcomplete, null, BackupStatusAlertLevel.Success);
                    break;
                // Finished with failures and failed both show only the failed count, formatted
                // into the singular or plural string, at Error level.
                case { State: AggregatedTransferState.CompletedWithFailures or AggregatedTransferState.Failed }:
                    this.Update(
                        string.Format(
                            scheduledBackupTransferState.Stats.FailedCount == 1
                                ? Strings.clouddrive_desktop_singular_errorsformat
                                : Strings.clouddrive_desktop_plural_errorsformat,
                            scheduledBackupTransferState.Stats.FailedCount),
                        null,
                        BackupStatusAlertLevel.Error);
                    break;
                case { State: AggregatedTransferState.InProgress }:
                    this.Update(Strings.clouddrive_desktop_upload_statuswindow_statusuploading, null, BackupStatusAlertLevel.Info);
                    break;
                // Still uploading but with failures: the count goes into the second text while the
                // level stays Info.
                case { State: AggregatedTransferState.InProgressWithFailures }:
                    this.Update(
                        Strings.clouddrive_desktop_upload_statuswindow_statusuploading,
                        string.Format(
                            scheduledBackupTransferState.Stats.FailedCount == 1
                                ? Strings.clouddrive_desktop_singular_errorsformat
                                : Strings.clouddrive_desktop_plural_errorsformat,
                            scheduledBackupTransferState.Stats.FailedCount),
                        BackupStatusAlertLevel.Info);
                    break;
                case { State: AggregatedTransferState.Preparing }:
                    this.Update(Strings.clouddrive_desktop_contextmenu_message_getchanges, null, BackupStatusAlertLevel.Info);
                    break;
                // Unknown outside the initial scan clears the status to an empty string at Normal
                // level.
                case { State: AggregatedTransferState.Unknown }:
                    this.Update(string.Empty, null, BackupStatusAlertLevel.Normal);
                    break;
            }
        }

        /// <summary>
        /// Maps each known schedule error to a header and a detail at Error level. The caller
        /// filters out ScheduleError.None, and any value not listed here throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        private void Update(ScheduleError error)
        {
            switch (error)
            {
                case ScheduleError.LocalFolderNotFound:
                    this.Update(
                        Strings.clouddrive_desktop_scheduleerror_foldermissing_header,
                        Strings.clouddrive_desktop_scheduleerror_foldermissing_text,
                        BackupStatusAlertLevel.Error);
                    break;
                case ScheduleError.DestinationNodeNotAvailable:
                    this.Update(
                        Strings.clouddrive_desktop_scheduleerror_destinationmissing_header,
                        Strings.clouddrive_desktop_scheduleerror_destinationmissing_text,
                        BackupStatusAlertLevel.Error);
                    break;
                // A missing external drive shows the disconnected header with the paused text as
                // its detail.
                case ScheduleError.ExternalDriveMissing:
                    this.Update(
                        Strings.clouddrive_desktop_backupitem_disconnected,
                        Strings.clouddrive_desktop_statuswindow_scheduletab_paused,
                        BackupStatusAlertLevel.Error);
                    break;
                case ScheduleError.NameConflict:
                    this.Update(
                        Strings.clouddrive_desktop_scheduleerror_nameconflict_header,
                        Strings.clouddrive_desktop_scheduleerror_nameconflict_text,
                        BackupStatusAlertLevel.Error);
                    break;
                default:
                    throw new ArgumentOutOfRangeException($"Unhandled Schedule-Error: {error}");
            }
        }
        /// <summary>
        /// Subscriptions are disposed only when disposing is true; _scope is set to null in both
        /// cases before the base cleans up.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                this._lastUpdatedTextRefreshSubscription?.Dispose();
                this._otherStateChangedSubscriptions?.Dispose();
                this._scope?.Dispose();
            }

            this._scope = null;
            base.Dispose(disposing);
        }

        /// <summary>
        /// Runs at construction and after each new enumeration time; the experiment flag is read
        /// again first so that the chosen path and the timer agree.
        /// </summary>
        private void InitializeLastUpdatedField()
        {
            this.SetEnableCxUploadSimplification();

            if (this._enableCXUploadSimplification)
            {
                this.InitializeLastUpdatedFieldCX();
                return;
            }

            // DateTimeOffset.MinValue is treated as no enumeration yet and hides the label.
            this.ShouldShowLastUpdatedText = this._scheduledBackupTransferState.LastEnumerationTime != DateTimeOffset.MinValue;
            this.LastUpdatedTextString = string.Format(
                Strings.clouddrive_desktop_scheduledbackupitem_lastupdatedtime,
                this._scheduledBackupTransferState.LastEnumerationTime.ToAgoShortString());
            // DateTimeOffset.DateTime drops the offset, so the tooltip shows the stored clock time
            // formatted for the current culture.
            this.LastUpdatedTextTooltip = this._scheduledBackupTransferState.LastEnumerationTime.DateTime.ToString(CultureInfo.CurrentCulture);

            // A new enumeration time changes the right refresh interval, so the timer is rebuilt.
            this.CreateLastUpdatedTextRefreshOnInterval();
        }

        /// <summary>
        /// Hands off to the CX timer when the flag is set; both timers share one field.
        /// Observable.Generate with an always-true condition and identity steps yields an endless
        /// stream. Its time selector runs before each element, so each wait is recomputed from the
        /// current age. ObserveOn moves the text write onto the UI thread for the binding.
        /// </summary>
        private void CreateLastUpdatedTextRefreshOnInterval()
        {
            if (this._enableCXUploadSimplification)
            {
                this.CreateLastUpdatedTextRefreshOnIntervalCX();
                return;
            }

            // dispose of the previous subscription as we will need to update the interval
            this._lastUpdatedTextRefreshSubscription?.Dispose();

            // Generate an observable sequence that will fire based on the time in GetLastUpdatedStringRefreshTimeInSeconds that has elapsed since we get the last enumeration time
            this._lastUpdatedTextRefreshSubscription = Observable
                .Generate(0, _ => true, i => i, i => i, _ => TimeSpan.FromSeconds(this.GetLastUpdatedStringRefreshTimeInSeconds()))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => this.LastUpdatedTextString = string.Format(Strings.clouddrive_desktop_scheduledbackupitem_lastupdatedtime,
                                       this._scheduledBackupTransferState.LastEnumerationTime.ToAgoShortString()));
        }

        /// <summary>
        /// Maps the age of the last enumeration to the next wait: 30 s gives 5, 90 s gives 60, 400
        /// s gives 300 and 4000 s gives 3600. The bounds are strict, so exactly 60 s still gives 5
        /// and exactly 3600 s gives 300. A future time (negative age) gives 5, and a MinValue time
        /// gives 3600.
        /// </summary>
        private int GetLastUpdatedStringRefreshTimeInSeconds()
        {
            try
            {
                // Get time difference in seconds
                double diff = (DateTimeOffset.Now - this._scheduledBackupTransferState.LastEnumerationTime).TotalSeconds;

                // The rules are: 
                // 5 seconds for times within a minute
                // 1 minute for times within five minutes
                // 5 minutes for times within an hour
                // 1 hour for times over an hour
                return diff switch
                {
                    var _ when diff > 3600 => 3600, // over an hour ago, we refresh every hour
                    var _ when diff > 300 => 300, // over five minutes ago, we refresh every 5 minutes
                    var _ when diff > 60 => 60, // over a minute ago, we refresh every 1 minute
                    _ => 5 // within a minute, refresh every 5 seconds
                };
            }
            catch
            {
                // Any exception during the computation falls back to a 30-second wait, so the
                // timer keeps running.
                return 30;
            }
        }

        /// <summary>
        /// CX variant: it uses the "updated" format, leaves the tooltip untouched and hides the
        /// label until the enumeration is 180 seconds old.
        /// </summary>
        private void InitializeLastUpdatedFieldCX()
        {
            // Example: an enumeration 200 s ago shows the label; one 100 s ago stays hidden until
            // a timer step re-evaluates it.
            this.ShouldShowLastUpdatedText = this._scheduledBackupTransferState.LastEnumerationTime != DateTimeOffset.MinValue &&
                                             (DateTimeOffset.Now - this._scheduledBackupTransferState.LastEnumerationTime).TotalSeconds >= MinTimeToShowLastUpdatedTextInSeconds;

            this.LastUpdatedTextString = string.Format(
                Strings.clouddrive_desktop_scheduledbackupitem_updatedtime,
                this._scheduledBackupTransferState.LastEnumerationTime.ToAgoShortString());

            this.CreateLastUpdatedTextRefreshOnIntervalCX();
        }

        /// <summary>
        /// The same endless Generate as the classic timer, but its delay function also updates the
        /// label's visibility.
        /// </summary>
        private void CreateLastUpdatedTextRefreshOnIntervalCX()
        {
            // dispose of the previous subscription as we will need to update the interval
            this._lastUpdatedTextRefreshSubscription?.Dispose();

            // Generate an observable sequence that will fire based on the time in GetLastUpdatedStringRefreshTimeInSecondsCX that has elapsed since we get the last enumeration time
            this._lastUpdatedTextRefreshSubscription = Observable
                .Generate(0, _ => true, i => i, i => i, _ => TimeSpan.FromSeconds(this.GetLastUpdatedStringRefreshTimeInSecondsCX()))
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => this.LastUpdatedTextString = string.Format(
                               Strings.clouddrive_desktop_scheduledbackupitem_updatedtime,
                               this._scheduledBackupTransferState.LastEnumerationTime.ToAgoShortString()));
        }

        /// <summary>
        /// Also serves as the visibility check: each reschedule sets ShouldShowLastUpdatedText, so
        /// the label appears at the first reschedule after 180 s. For example, at 150 s the wait is
        /// 60, and the label shows at the step near 210 s.
        /// </summary>
        private int GetLastUpdatedStringRefreshTimeInSecondsCX()
        {
            try
            {
                // Get time difference in seconds
                double diff = (DateTimeOffset.Now - this._scheduledBackupTransferState.LastEnumerationTime).TotalSeconds;

                // The MinValue check is needed because a MinValue age is huge and would otherwise
                // pass the 180-second test, showing the label for a never-enumerated item.
                this.ShouldShowLastUpdatedText = diff >= MinTimeToShowLastUpdatedTextInSeconds &&
                                                 this._scheduledBackupTransferState.LastEnumerationTime != DateTimeOffset.MinValue;

                // The rules are: 
                // 5 seconds for times within a minute
                // 1 minute for times within five minutes
                // 5 minutes for times within an hour
                // 1 hour for times over an hour
                return diff switch
                {
                    var _ when diff > 3600 => 3600, // over an hour ago, we refresh every hour
                    var _ when diff > 300 => 300, // over five minutes ago, we refresh every 5 minutes
                    var _ when diff > 60 => 60, // over a minute ago, we refresh every 1 minute
                    _ => 5 // within a minute, refresh every 5 seconds
                };
            }
            catch
            {
                // Same 30-second fallback as the classic path; visibility keeps its last value
                // when an exception occurs.
                return 30;
            }
        }

        #endregion // Private Methods
    }
}
