/*
 * Reacts to a name-conflict report for a backup schedule. If the schedule already has a
 * ConflictResolution, the manual-upload database applies it at once, and the count of updated
 * records goes into a health metric. Otherwise the user is asked. A conflict modal is queued on
 * the drive window every time. When that window is closed, the handler either opens it, if the
 * customer settings force this once, or publishes a throttled toast whose button opens it. The
 * only mutable state is the time of the last toast that was published successfully, kept per
 * handler instance.
 */
using System;
using System.Reactive;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services.Events.CloudDriveNotifications;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.Weblab;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DriveBackupTab;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;
using ReactiveUI;
using Serilog.Events;

namespace Amazon.CloudDrive.Services.Events.EventHandlers;

/// <summary>
/// Event Handler for <see cref="ResolveScheduleNameConflictsEvent"/>
/// 
/// This is an implicitly used class. It is used by dependency injection in App.cs.
/// </summary>
[UsedImplicitly]
public class ResolveScheduleNameConflictsEventHandler: AsyncCloudDriveEventHandler<ResolveScheduleNameConflictsEvent>
{
    private readonly ISchedulesManager _schedulesManager;
    private readonly IManualUploadDatabase _manualUploadDatabase;
    private readonly IWeblabManager _weblabManager;
    private readonly IHealthMetricService _healthMetricService;
    private readonly IDriveWindowService _driveWindowService;
    private readonly IEventService _eventService;
    private readonly IToastNotificationService _toastNotificationService;
    private readonly IAppSettings _appSettings;
    /// <summary>
    /// Wrapped in Mutable and read through TryInvoke on each use, so the settings in effect at the
    /// time of the event are used; a null result counts as not forced.
    /// </summary>
    private readonly Mutable<ICustomerSettings> _customerSettings;
    private readonly IClock _clock;

    /// <summary>
    /// Starts at MinValue, so the first toast is not held back by the throttle; it moves forward
    /// only when Publish reports success.
    /// </summary>
    private DateTimeOffset _lastNotificationShowTime;

    public ResolveScheduleNameConflictsEventHandler(ISchedulesManager schedulesManager, IManualUploadDatabase manualUploadDatabase, 
        IWeblabManager weblabManager, IHealthMetricService healthMetricsService, IDriveWindowService driveWindowService, 
        IEventService eventService, IToastNotificationService toastNotificationService, IAppSettings appSettings, 
        Mutable<ICustomerSettings> customerSettings, IClock clock)
    {
        if (schedulesManager == null) throw new ArgumentNullException(nameof(schedulesManager));
        if (manualUploadDatabase == null) throw new ArgumentNullException(nameof(manualUploadDatabase));
        if (weblabManager == null) throw new ArgumentNullException(nameof(weblabManager));
        if (healthMetricsService == null) throw new ArgumentNullException(nameof(healthMetricsService));
        if (driveWindowService == null) throw new ArgumentNullException(nameof(driveWindowService));
        if (eventService == null) throw new ArgumentNullException(nameof(eventService));
        if (toastNotificationService == null) throw new ArgumentNullException(nameof(toastNotificationService));
        if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
        if (customerSettings == null) throw new ArgumentNullException(nameof(customerSettings));
        if (clock == null) throw new ArgumentNullException(nameof(clock));

        _schedulesManager = schedulesManager;
        _manualUploadDatabase = manualUploadDatabase;
        _weblabManager = weblabManager;
        _healthMetricService = healthMetricsService;
        _driveWindowService = driveWindowService;
        _eventService = eventService;
        _toastNotificationService = toastNotificationService;
        _appSettings = appSettings;
        _customerSettings = customerSettings;
        _clock = clock;
        _lastNotificationShowTime = DateTimeOffset.MinValue;
    }


    public override async Task OnNext(ResolveScheduleNameConflictsEvent value)
    {
        if (value == null) throw new ArgumentNullException(nameof(value));

        // Looked up on each event, so the schedule's current ConflictResolution decides which
        // branch runs.
        IScheduleRecord schedule = _schedulesManager.GetScheduleRecordById(value.ScheduleId);

        switch (schedule.ConflictResolution)
        {
            case ConflictResolution.None:
                RequestResolution(schedule, value.CountOfConflicts);
                break;
            default:
                // A stored choice means no UI at all: the database applies it to the schedule's
                // conflicts, and the returned updatedRecords value is logged in the Resolved
                // metric, pivoted by that choice.
                var updatedRecords = _manualUploadDatabase.ResolveNameConflictsForSchedule(
                    schedule.ScheduleId,
                    schedule.ConflictResolution);

                _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.NameConflictError.Resolved, schedule.ConflictResolution, updatedRecords, null, LogEventLevel.Information, null);
                break;
        }
    }

    private void OpenDialog(FileNameConflictWindowParams windowParams)
    {
        _driveWindowService.EnqueueModal(windowParams);
    }

    private void OpenMainWindow(DriveWindowLaunchSource launchSource)
    {
        _eventService.Publish(new ShowDriveWindowIntent(Screen.Backup, launchSource, TransferItemFilter.All, 0));
    }

    private bool ForceShowNameConflictModal()
    {
        var currentCustomerSettings = _customerSettings.TryInvoke();

        // One-shot flag: when it is set, it is cleared right away, so only one event opens the
        // main window and later ones fall back to the toast path.
        var isForced = currentCustomerSettings?.ForceShowNameConflictModal ?? false;
        if (isForced)
        {
            currentCustomerSettings.ForceShowNameConflictModal = false;
        }

        return isForced;
    }

    private void RequestResolution(IScheduleRecord schedule, int countOfConflicts)
    {
        // Counted on every request, whether or not a window or a toast follows.
        _healthMetricService.AddHealthMetric(HealthMetrics.NameConflictModal.Show, 1L, null, LogEventLevel.Information, null);

        // Only a closed drive window needs a way in; an open window just receives the modal queued
        // below.
        if (!_driveWindowService.IsOpen)
        {
            if(ForceShowNameConflictModal())
            {
                OpenMainWindow(DriveWindowLaunchSource.FromNameConflictModal);
            }
            else
            { 
                ShowNotification();
            }
        }

        // Queued on every path, including when the window stays closed and the throttle stopped
        // the toast.
        OpenDialog(new FileNameConflictWindowParams(schedule, countOfConflicts));
    }

    private void ShowNotification()
    {
        if (!ShouldShowNotification())
        {
            return;
        }

        var notification = MakeNotification();
        
        // The show time and the Shown metric are recorded only if Publish returns true, so a
        // rejected toast does not start the throttle period.
        if(_toastNotificationService.Publish(notification))
        {
            _lastNotificationShowTime = _clock.Now;
            _healthMetricService.AddHealthMetric(HealthMetrics.NameConflictNotification.Shown, 1L, null, LogEventLevel.Information, null);
        }
    }

    private IToastNotification MakeNotification()
    {
        // DedupeId is the class name, so every toast from this handler carries the same id.
        var notification = new FileNameConflictNotification
        {
            Title = Strings.clouddrive_desktop_filenameconflict_toast_title,
            Message = Strings.clouddrive_desktop_filenameconflict_toast,
            ActionButtonText = Strings.clouddrive_desktop_filenameconflict_toast_button,
            Priority = ToastNotificationPriority.High,
            DedupeId = nameof(ResolveScheduleNameConflictsEventHandler),
        };
        
        // The click is handled on RxApp.MainThreadScheduler. It counts the click, then publishes
        // the window intent only if the drive window is still closed.
        notification.OnActionClicked.ObserveOn(RxApp.MainThreadScheduler).Subscribe(_ =>
        {
            _healthMetricService.AddHealthMetric(HealthMetrics.NameConflictNotification.Clicked, 1L, null, LogEventLevel.Information, null);

            if (!_driveWindowService.IsOpen)
            {
                OpenMainWindow(DriveWindowLaunchSource.FromNameConflictNotification);
            }
        });

        // A dismissal only adds a metric, and it is observed on the task pool scheduler.
        notification.OnDismissed.ObserveOn(RxApp.TaskpoolScheduler).Subscribe(_ =>
        {
            _healthMetricService.AddHealthMetric(HealthMetrics.NameConflictNotification.Dismissed, 1L, null, LogEventLevel.Information, null);
        });

        return notification;
    }

    private bool ShouldShowNotification()
    {
        // The app-setting switch is checked before the throttle, so turning it off stops toasts
        // regardless of timing.
        if(!_appSettings.FileConflictNotificationEnabled)
        {
            return false;
        }

        // Example: with FileConflictNotificationThrottleHours at 24 and the last toast at 10:00, a
        // conflict at 20:00 the same day gives an earliest show time of 10:00 the next day, so no
        // toast is shown.
        var timeThreshold = TimeSpan.FromHours(_appSettings.FileConflictNotificationThrottleHours);
        var earliestShowTime = _lastNotificationShowTime + timeThreshold;
        if (_clock.Now < earliestShowTime)
        {
            return false;
        }

        return true;
    }
}
