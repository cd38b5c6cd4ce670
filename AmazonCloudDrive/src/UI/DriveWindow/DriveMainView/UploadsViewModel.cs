/*
 * Turns backup transfer state and the worker state machine into the values an uploads row binds
 * to. These are whether the row is hidden, how many items remain, a time-remaining estimate, and
 * whether pause or resume is shown and enabled. Four property observers deliver on the main-thread
 * scheduler. Each one recomputes the derived values from current state rather than from the value
 * it carries, so the order of events does not matter. The subscriptions live until Dispose.
 */
using System;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using ReactiveUI;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Workers;

namespace Amazon.CloudDrive.UI.DriveWindow.DriveMainView;
public class UploadsViewModel : ReactiveObject, IDisposable
{
	/// <summary>
	/// Three days times 86,400 seconds gives a cap of 259,200 seconds; at or above it, the estimate
	/// always reads three days.
	/// </summary>
	private static readonly double MAX_REMAINING_DAYS = 3;
	private static readonly double SECONDS_IN_DAY = 86400;
	private bool _isHidden = true;
	private string _uploadingText = "";
	private string _timeRemainingText = "";
	private bool _pauseButtonVisible = false;
	private bool _resumeButtonVisible = false;
	/// <summary>
	/// Starts true and is only updated by the GlobalState observer, so it keeps its last value
	/// between worker state changes.
	/// </summary>
	private bool _pauseResumeButtonEnabled = true;

	public string UploadingText
	{
		get => _uploadingText;
		set => this.RaiseAndSetIfChanged(ref _uploadingText, value);
	}

	public string TimeRemainingText
	{
		get => _timeRemainingText;
		set => this.RaiseAndSetIfChanged(ref _timeRemainingText, value);
	}

	public bool IsHidden
	{
		get => _isHidden;
		set => this.RaiseAndSetIfChanged(ref _isHidden, value);
	}

	public bool PauseButtonVisible
	{
		get => _pauseButtonVisible;
		set => this.RaiseAndSetIfChanged(ref _pauseButtonVisible, value);
	}
	
	public bool ResumeButtonVisible
	{
		get => _resumeButtonVisible;
		set => this.RaiseAndSetIfChanged(ref _resumeButtonVisible, value);
	}
	
	public bool PauseResumeButtonEnabled
	{
		get => _pauseResumeButtonEnabled;
		set => this.RaiseAndSetIfChanged(ref _pauseResumeButtonEnabled, value);
	}

	private readonly IGlobalBackupTransferState _globalBackupTransferState;
	private readonly IAppStatus _appStatus;
	private readonly IDisposable? _subscriptions;

	public UploadsViewModel(IGlobalBackupTransferState globalBackupTransferState, IAppStatus appStatus)
	{
		_globalBackupTransferState = globalBackupTransferState ?? throw new ArgumentNullException(nameof(globalBackupTransferState), "[NullGuard] globalBackupTransferState is null.");
		_appStatus = appStatus ?? throw new ArgumentNullException(nameof(appStatus), "[NullGuard] appStatus is null.");
		
		// Subscriptions are wired only after both dependencies are checked, because every handler
		// reads them.
		_subscriptions = WireEvents();
	}

	private IDisposable WireEvents()
	{
		var subscription = new CompositeDisposable();

		_globalBackupTransferState.ObservableForPropertyValue(x => x.TotalUploadSecondsLeft).ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(_ =>
			{
				UpdateItemsRemaining();
				UpdateTimeRemaining();
				UpdatePauseResumeButtonVisibility();
			}).WithScope(subscription);

		_globalBackupTransferState.ObservableForPropertyValue(x => x.Stats.RemainingCountWithoutSuspended).ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(_ =>
			{
				UpdateItemsRemaining();
				UpdateTimeRemaining();
				UpdatePauseResumeButtonVisibility();
			}).WithScope(subscription);

		_globalBackupTransferState.ObservableForPropertyValue(x => x.ScheduledBackupsPaused).ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(_ =>
			{
				UpdateItemsRemaining();
				UpdateTimeRemaining();
				UpdatePauseResumeButtonVisibility();
			}).WithScope(subscription);

		// Only a worker state change recomputes whether the pause/resume button is enabled; the
		// other three sources leave it as it is.
		_appStatus.WorkersStateMachine.ObservableForPropertyValue(x => x.GlobalState).ObserveOn(RxApp.MainThreadScheduler)
			.Subscribe(_ =>
			{
				UpdateItemsRemaining();
				UpdateTimeRemaining();
				UpdatePauseResumeButtonVisibility();
				UpdatePauseResumeButtonEnabled();
			}).WithScope(subscription);

		return subscription;
	}

	private void UpdateTimeRemaining()
	{
		var timeRemainingSeconds = _globalBackupTransferState.TotalUploadSecondsLeft;
		var timeRemainingBytes = _globalBackupTransferState.Stats.SimpleUploadQueuedBytes + _globalBackupTransferState.Stats.MultipartUploadQueuedBytes;
		var timeRemainingCount = _globalBackupTransferState.Stats.RemainingCountWithoutSuspended;

		//No time estimate because nothing else to be done
		if (timeRemainingSeconds <= 0 && timeRemainingBytes <= 0 && timeRemainingCount <= 0)
		{
			TimeRemainingText = Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_verifying_files_message;
		}
		//The remaining serialized time is not calculated yet, but there is some stuff to be uploaded
		else if (timeRemainingSeconds <= 0 && (timeRemainingBytes > 0 || timeRemainingCount > 0))
		{
			TimeRemainingText = Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_calculating_time_remaining_message;
		}
		//More than maximum supported time
		else if (timeRemainingSeconds >= MAX_REMAINING_DAYS * SECONDS_IN_DAY)
		{
			TimeRemainingText = string.Format(Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_days_remaining_message, Math.Ceiling(MAX_REMAINING_DAYS));
		}
		else
		{
			TimeRemainingText = FormatTimeRemaining(TimeSpan.FromSeconds(timeRemainingSeconds));
		}
	}

	private static string FormatTimeRemaining(TimeSpan timeSpan)
	{
		if (timeSpan.TotalDays >= 1)
		{
			if (timeSpan.TotalDays > MAX_REMAINING_DAYS)
			{
				return string.Format(Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_days_remaining_message, Math.Ceiling(MAX_REMAINING_DAYS));
			}
			else
			{
				return string.Format(Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_days_remaining_message, Math.Ceiling(timeSpan.TotalDays));
			}
		}
		if (timeSpan.TotalHours >= 1)
		{
			return string.Format(Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_hours_remaining_message, Math.Ceiling(timeSpan.TotalHours));
		}
		if (timeSpan.TotalMinutes >= 1)
		{
			return string.Format(Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_minutes_remaining_message, Math.Ceiling(timeSpan.TotalMinutes));
		}
		return string.Format(Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_seconds_remaining_message, Math.Ceiling(timeSpan.TotalSeconds));
	}

	private void UpdateItemsRemaining()
	{
		int uploadingCount = _globalBackupTransferState.Stats.RemainingCountWithoutSuspended;

		// When nothing remains, the row is hidden and UploadingText keeps its old value. Exactly
		// one item uses the singular message; any other count uses the plural message with the
		// number.
		if (uploadingCount <= 0)
		{
			IsHidden = true;
		}
		else
		{
			IsHidden = false;

			UploadingText = uploadingCount == 1 ?
				Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_uploading_item_singular_message :
				string.Format(Amazon.CloudDrive.Resources.Strings.clouddrive_desktop_uploading_item_plural_message, uploadingCount);
		}
	}

	void UpdatePauseResumeButtonVisibility()
	{
		// Counts as paused if either the aggregated worker state has the Paused flag or scheduled
		// backups are paused.
		bool workersPausedGlobal = _appStatus.WorkersStateMachine.GlobalState.HasFlag(AggregatedWorkerState.Paused);
		bool isPaused = workersPausedGlobal || _globalBackupTransferState.ScheduledBackupsPaused;
		
		//we only care about scheduled backups
		int scheduledBackupsWithJobs =  _globalBackupTransferState.ScheduledBackupTransferStates.Values.Sum(s => s.Stats.TotalCount);
		
		// Both buttons are hidden when the scheduled backups hold no jobs in total; otherwise
		// exactly one of them shows, matching the paused state.
		PauseButtonVisible = !isPaused && scheduledBackupsWithJobs > 0;
		ResumeButtonVisible = isPaused && scheduledBackupsWithJobs > 0;
	}
	
	void UpdatePauseResumeButtonEnabled()
	{
		var globalBackupSchedulerState = _appStatus.WorkersStateMachine.GlobalState;
		// The button is enabled only while the aggregated worker state carries the Running flag.
		PauseResumeButtonEnabled = globalBackupSchedulerState.HasFlag(AggregatedWorkerState.Running);
	}
	

	public void Dispose()
	{
		// Disposes the composite that WireEvents scoped every subscription to.
		_subscriptions?.Dispose();
	}
}
