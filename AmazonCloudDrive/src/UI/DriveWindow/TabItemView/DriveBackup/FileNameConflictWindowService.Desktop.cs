/*
 * Shows the file-name-conflict prompt as a sheet on the drive window and cleans up when that
 * window closes. InternalShow builds a view model from the schedule record and conflict count,
 * creates the view and window controllers on the first show only, and registers a will-close
 * observer for that window. It then records a health metric and asks the drive window controller
 * to present the window as a sheet. When the window closes, OnWindowCloseHandler removes that
 * observer, ends the sheet on its parent and then defers to the base handler. InternalClose only
 * closes the window, and AppKit's will-close notification then drives the cleanup.
 */
using System;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.DriveWindow.DriveBackupTab;
using Amazon.CloudDrive.UI.DriveWindow.DriveMainView;
using AppKit;
using CoreFoundation;
using Foundation;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.DriveWindow.TabItemView.DriveBackup;

public class FileNameConflictWindowService : AsyncWindowServiceBase<FileNameConflictWindowParams, FileNameConflictViewModel>
{
    private readonly IDriveWindowController _driveWindowController;
    private readonly IHealthMetricService _healthMetricService;
    /// <summary>
    /// Builds the view model from the schedule record and the number of conflicting names carried
    /// in the show parameters.
    /// </summary>
    private Func<IScheduleRecord, int, FileNameConflictViewModel> _viewModelFactory;
    /// <summary>
    /// Token returned by AddObserver, kept so the close handler can remove exactly this
    /// registration; each show replaces it with a new token.
    /// </summary>
    private NSObject _windowCloseToken;

    public FileNameConflictWindowService(IDialogService dialogService,
        IEventService eventService,
        IDriveWindowController driveWindowController,
        IHealthMetricService healthMetricService,
        Func<IScheduleRecord, int, FileNameConflictViewModel> viewModelFactory)
        : base(dialogService, eventService)
    {
        _ = Guard.NotNull(dialogService, nameof(dialogService));
        _ = Guard.NotNull(eventService, nameof(eventService));
        _ = Guard.NotNull(driveWindowController, nameof(driveWindowController));
        _ = Guard.NotNull(healthMetricService, nameof(healthMetricService));
        _ = Guard.NotNull(viewModelFactory, nameof(viewModelFactory));

        _driveWindowController = driveWindowController;
        _healthMetricService = healthMetricService;
        _viewModelFactory = viewModelFactory;
    }

    protected override string EventTag => $"NameConflictModal";

    protected override void InternalClose()
    {
        WindowController?.Close();
    }

    protected override void InternalShow(FileNameConflictWindowParams param)
    {
        FileNameConflictViewModel viewModel = _viewModelFactory(param.ScheduleRecord, param.CountOfConflicts);

        // Controllers are only built when both are still null, so later shows reuse the existing
        // window and view controller.
        if (WindowController is null && ViewController is null)
        {
            ViewController = new FileNameConflictViewController(viewModel);

            // PreventsApplicationTerminationWhenModal is false, so the app can still quit while
            // this sheet is up.
            WindowController = new NSWindowController
            {
                Window = new NSWindow
                {
                    TitleVisibility = NSWindowTitleVisibility.Hidden,
                    ContentView = ViewController.View,
                    PreventsApplicationTerminationWhenModal = false
                }
            };
        }

        // Passing the window as the notification object limits the observer to this window, so
        // other windows closing do not reach the handler.
        _windowCloseToken = NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification, OnWindowCloseHandler, WindowController!.Window);
        _healthMetricService.AddHealthMetric(HealthMetrics.WindowOpened.NameConflictModal, 1);
        // The window is attached as a sheet of the drive window rather than shown on its own; its
        // launch source is reported as Unknown.
        _driveWindowController.BeginSheet(WindowController!.Window!, DriveWindowLaunchSource.Unknown);
    }

    protected override void OnWindowCloseHandler(NSNotification notification)
    {
        notification?.Dispose();

        if (WindowController?.Window is not null)
        {
            // Removing the token keeps the handler from running again for the same registration.
            NSNotificationCenter.DefaultCenter.RemoveObserver(_windowCloseToken);
        }

        // Ends the sheet on its parent so the drive window leaves the modal state; the
        // null-conditional chain does nothing if the window has no sheet parent.
        WindowController?.Window?.SheetParent?.EndSheet(WindowController?.Window!);

        base.OnWindowCloseHandler(notification);
    }
}
