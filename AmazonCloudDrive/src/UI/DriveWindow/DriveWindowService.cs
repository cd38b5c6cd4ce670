/*
 * Runs the main status window: it creates the window on first show, passes requests from services
 * to the view controller on the main thread, and shows a queue of modal dialogs one at a time.
 * InternalShow builds the view model, controller and window once, picks the screen, brings the
 * window forward, signals WindowOpened and drains the modal queue. EnqueueModal adds dialogs,
 * dropping a file-name conflict when one for the same schedule id is already queued, and
 * TryShowNextModal shows them while the window is open, so items queued while it is closed wait
 * for the next show. Most view-facing methods post their work to the main thread and check the
 * window and controller before touching them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading;
using AppKit;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.UI.Controls.WindowControls;
using Amazon.CloudDrive.UI.DriveWindow.DriveBackupTab;
using Amazon.CloudDrive.UI.DriveWindow.DriveMainView;
using Autofac;
using Foundation;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.ModalWindow;
using Amazon.CloudDrive.Services.LiteModalWindow;
using CoreGraphics;
using Amazon.CloudDrive.Services.Feedback;
using System.Reactive.Threading.Tasks;
using System.Reactive.Subjects;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.DriveWindow
{
    /// <summary>
    /// Main status window
    /// </summary>
    /// <seealso cref="Amazon.CloudDrive.UI.AsyncWindowServiceBase{DriveWindowParams, DriveWindowViewModel}" />
    public class DriveWindowService : AsyncWindowServiceBase<DriveWindowParams, DriveWindowViewModel>, IDriveWindowService, ICloudNodeProvider, DriveMainView.IDriveWindowController
    {
        #region Private Fields

        /// <summary>
        /// A count of one, taken with a zero timeout, marks that a drain of the modal queue is
        /// running, so only one drain proceeds.
        /// </summary>
        private readonly SemaphoreSlim _modalSemaphore;
        /// <summary>
        /// Emits true each time InternalShow brings the window forward; this class never emits
        /// false.
        /// </summary>
        private readonly Subject<bool> _windowOpenedSubject;
        /// <summary>
        /// The factory is invoked only when no view model is held yet.
        /// </summary>
        private readonly LateBound<DriveWindowViewModel> _driveWindowViewModelFactory;
        private readonly IAppStatus _appStatus;
        private readonly Mutable<ICustomerSettings> _customerSettings;
        private readonly LateBound<IWindowQueue<FileNameConflictWindowParams>> _fileNameConflictWindowService;
        /// <summary>
        /// Holds FileNameConflictWindowParams and IModalViewModel items. The item being shown stays
        /// at the head until it is dequeued, so the duplicate check still sees it.
        /// </summary>
        private readonly Queue<object> _modalQueue;
        /// <summary>
        /// This is the WillClose observer token; OnWindowCloseHandler removes it.
        /// </summary>
        private NSObject _windowCloseToken;

        #endregion

        #region Constructor

        /// <summary>
        /// The event and dialog services go to the base class; the rest are stored for use when the
        /// window is shown.
        /// </summary>
        public DriveWindowService(
            LateBound<DriveWindowViewModel> driveWindowViewModel,
            IEventService eventService,
            IAppStatus appStatus,
            Mutable<ICustomerSettings> customerSettings,
            IDialogService dialogService,
            LateBound<IWindowQueue<FileNameConflictWindowParams>> fileNameConflictWindowService)
            : base(dialogService, eventService)
        {
            if (driveWindowViewModel == null)
            {
                throw new ArgumentNullException(nameof(driveWindowViewModel));
            }
            if (eventService == null)
            {
                throw new ArgumentNullException(nameof(eventService));
            }

            if (appStatus == null)
            {
                throw new ArgumentNullException(nameof(appStatus));
            }

            if (customerSettings == null)
            {
                throw new ArgumentNullException(nameof(customerSettings));
            }

            if (dialogService == null)
            {
                throw new ArgumentNullException(nameof(dialogService));
            }

            if (fileNameConflictWindowService == null)
            {
                throw new ArgumentNullException(nameof(fileNameConflictWindowService));
            }


            _modalSemaphore = new SemaphoreSlim(1, 1);
            _driveWindowViewModelFactory = driveWindowViewModel;
            _appStatus = appStatus;
            _customerSettings = customerSettings;
            _fileNameConflictWindowService = fileNameConflictWindowService;
            _modalQueue = new Queue<object>();
            _windowOpenedSubject = new Subject<bool>();
        }
        #endregion

        #region IDriveWindowService Implementation

        public IObservable<bool> WindowOpened => _windowOpenedSubject;
        public Screen InitialScreen { get; set; }

        public void ShowFeedback(FeedbackCampaign feedbackCampaign)
        {
            if (feedbackCampaign == null)
            {
                throw new ArgumentNullException(nameof(feedbackCampaign));
            }

            // The work is posted to the main thread so background callers can use this method.
            // IsOpen is checked inside the block because the window may close before the block
            // runs.
            InvokeOnMainThread(() =>
            {
                if (!IsOpen)
                {
                    return;
                }
                if (ViewController is DriveMainViewController mainViewController)
                {
                    mainViewController.View.ShowFeedbackView(feedbackCampaign);
                }
            });
        }

        public void EnqueueModal(object obj)
        {
            if (obj == null)
            {
                throw new ArgumentNullException(nameof(obj));
            }

           // Only conflict params are checked for duplicates; any other object is always queued.
           // For example, a second conflict for schedule 42 while the first is still queued is
           // dropped, and no metrics are recorded for it.
           if (obj is FileNameConflictWindowParams windowParam)
            {
                // If there is already a file name conflict in the queue for the same schedule id, return
                if (SameFileNameConflictWindowExists(windowParam))
                {
                    return;
                }
                App.AddHealthMetric(HealthMetrics.NameConflictModal.Enqueue);
                App.AddBusinessMetric(BusinessMetrics.EnqueueModal, 1, windowParam.ScheduleRecord.ScheduleId, "NameConflictModal");
            }


            _modalQueue.Enqueue(obj);

            // If a drain is already running this returns at once. The running loop still picks up
            // the new item because it checks the queue again on each pass.
            TryShowNextModal();
        }
        /// <summary>
        /// Scans the whole queue, including the head item that may be on screen right now.
        /// </summary>
        bool SameFileNameConflictWindowExists(FileNameConflictWindowParams windowParams)
        {
            foreach (var item in _modalQueue)
            {
                if (item is FileNameConflictWindowParams windowParam && windowParam.ScheduleRecord.ScheduleId == windowParams.ScheduleRecord.ScheduleId)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// The caller does not wait for this method. It takes the semaphore without blocking, shows
        /// queued items in order, and releases the semaphore when the queue is empty or the window
        /// is no longer open.
        /// </summary>
        private async void TryShowNextModal()
        {
            if (!_modalSemaphore.Wait(0))
            {
                // if we aren't able to acquire the semaphore, we return out as another modal is currently processing
                return;
            }

            try
            {
                // The condition is checked again after each item. If the window closes, the loop
                // stops and the remaining items stay queued for the next InternalShow.
                while (_modalQueue.Any() && IsOpen)
                {
                    // The item is only peeked here and dequeued after it is shown, so it still
                    // counts for duplicate checks while a conflict window is being awaited.
                    var nextModal = _modalQueue.Peek();
                    if (nextModal != null)
                    {
                        if (nextModal is FileNameConflictWindowParams windowParams)
                        {
                            // The loop resumes only after the task from ShowNext completes.
                            await _fileNameConflictWindowService.Invoke().ShowNext(windowParams);
                        }
                        if (nextModal is IModalViewModel modalViewModel)
                        {
                            // ShowModalWindow only posts the work to the main thread and returns,
                            // so the loop dequeues this item and moves on without waiting.
                            ShowModalWindow(modalViewModel);
                        }
                        _modalQueue.Dequeue();
                    }
                }
            }
            finally
            {
                // The release sits in a finally block so an exception from ShowNext does not leave
                // the semaphore taken, which would stop any later drain.
                _modalSemaphore.Release();
            }
        }

        /// <summary>
        /// Metrics are recorded inside the main-thread block, so they count only modals that were
        /// actually passed to the controller.
        /// </summary>
        public void ShowModalWindow(IModalViewModel vm)
        {
            if (vm == null)
            {
                throw new ArgumentNullException(nameof(vm));
            }

            InvokeOnMainThread(() =>
            {
                if (!IsOpen)
                {
                    return;
                }

                if (!(ViewController is DriveMainViewController mainViewController))
                {
                    return;
                }
                App.AddBusinessMetric(BusinessMetrics.ViewOpened, 1, vm.ModalViewGuid, "ModalView");
                App.AddHealthMetric(HealthMetrics.ModalView.Opened);
                mainViewController.ShowModalView(vm);
            });
        }

        /// <summary>
        /// The checks are the same as in ShowModalWindow, but no metrics are recorded.
        /// </summary>
        public void ShowLiteModalWindow(ILiteModalViewModel vm)
        {
            if (vm == null)
            {
                throw new ArgumentNullException(nameof(vm));
            }

            InvokeOnMainThread(() =>
            {
                if (!IsOpen)
                {
                    return;
                }

                if (!(ViewController is DriveMainViewController mainViewController))
                {
                    return;
                }

                mainViewController.ShowLiteModalView(vm);
            });
        }

        /// <summary>
        /// Unlike the other view methods, this one and ShowDragDropScanningOverlay check only the
        /// controller type, not IsOpen.
        /// </summary>
        public void RemoveDragDropScanningOverlay()
        {
            InvokeOnMainThread(() =>
            {
                if (ViewController is DriveMainViewController vc)
                {
                    vc.RemoveDragDropScanningOverlay();
                }
            });
        }

        public void ShowDragDropScanningOverlay()
        {
            InvokeOnMainThread(() =>
            {
                if (ViewController is DriveMainViewController vc)
                {
                    vc.ShowDragDropScanningOverlay();
                }
            });
        }

        #endregion

        #region AsyncWindowServiceBase Overrides

        /// <summary>
        /// RecordBusinessMetrics compares this tag with the base class's StartupTag.
        /// </summary>
        protected override string EventTag { get; } = "StatusScreen";

        /// <summary>
        /// Does nothing if no window controller was ever created.
        /// </summary>
        protected override void InternalClose()
        {
            WindowController?.Close();
        }

        protected override void InternalShow(DriveWindowParams param)
        {
            // When signed out, this returns before any metric is recorded, so no window is created
            // or brought forward, WindowOpened does not fire and the modal queue is not drained.
            if (!_appStatus.IsCustomerSignedIn)
            {
                return;
            }
            // If the settings cannot be obtained, the display-mode argument is null.
            App.AddBusinessMetric(BusinessMetrics.LaunchDriveWindow, 1, param.LaunchSource.ToString(), _customerSettings.TryInvoke()?.BackupItemsDisplayMode.ToString());
            // No screen asked for (the start, unless the first-run window chose one): the window
            // shows the Backup tab, and its selection says so (drops are taken on Backup only).
            var screen = param.InitialScreen == Screen.None ? Screen.Backup : param.InitialScreen;

            // The window, the controller and the close observer are built only when neither
            // controller exists. The view model is created only if none is held, so a later show
            // can reuse it.
            if (!IsOpen)
            {
                // Create a new viewmodel and set it as the data source
                ViewModel ??= _driveWindowViewModelFactory.Invoke();

                // Create the window controller
                if (WindowController == null && ViewController == null)
                {
                    ViewController = new DriveMainViewController(ViewModel);
                    WindowController = new DriveThemedWindowController
                    {
                        Title = Strings.clouddrive_desktop_title,
                        BackgroundColor = Theme.Colors.Secondary5.GetNSColor(),
                        ContentViewController = ViewController,
                        WindowStyle = NSWindowStyle.Closable | NSWindowStyle.Miniaturizable | NSWindowStyle.Resizable | NSWindowStyle.Titled,
                        WindowFrame = new CGRect(0, 0, 1130, 770)
                    };
                    // The observer is tied to this window's WillClose notification only.
                    _windowCloseToken = NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification, OnWindowCloseHandler, WindowController.Window);

                    //VERY IMPORTANT! Set the ViewModel.SelectedScreen before setting the HomeViewController and masterDetailView.Window because the
                    //view model values will tell the DriveMasterDetailView what navigation/content VCs to load, if we wait for the HomeViewController
                    // to be set before setting the SelectedScreen, the masterDetailView will not be loaded and the windows screen will be blank.
                    ViewModel.SetSelectedScreen(screen);
                }
            }
            else
            {
                // A launch from the dock icon keeps whatever screen the window already shows; any
                // other source switches to the requested screen. For example, a dock launch with
                // Screen.None changes nothing, while another source with Screen.None selects
                // Backup.
                if (param.LaunchSource != DriveWindowLaunchSource.FromDockIcon)
                {
                    ViewModel.SetSelectedScreen(screen);
                }
            }

            App.AddHealthMetric(HealthMetrics.WindowOpened.StatusScreen, 1, $"Source: {param.LaunchSource}, Filter: {param.TransferItemFilter?.ToString() ?? "None"}");

            // OrderFrontRegardless brings the window forward even when the app is not active, and
            // the window is then made key.
            WindowController.Window.OrderFrontRegardless();
            WindowController.Window.MakeKeyWindow();
            _windowOpenedSubject.OnNext(true);

            // Drains any modals that were queued while the window was closed.
            TryShowNextModal();
        }

        /// <summary>
        /// Because EventTag is fixed as "StatusScreen", whether the metric is recorded depends only
        /// on the value of the base class's StartupTag.
        /// </summary>
        protected override void RecordBusinessMetrics(DriveWindowParams param)
        {
            if (EventTag != StartupTag)
            {
                App.AddBusinessMetric(BusinessMetrics.WindowOpened, 1, EventTag, param.LaunchSource.ToString());
            }
        }

        /// <summary>
        /// Removing the observer here means a window built later registers its own observer; the
        /// base handler does the rest of the close handling.
        /// </summary>
        protected override void OnWindowCloseHandler(NSNotification notification)
        {
            notification?.Dispose();
            NSNotificationCenter.DefaultCenter.RemoveObserver(_windowCloseToken);
            base.OnWindowCloseHandler(notification);
        }

        /// <summary>
        /// withPrefix is passed through unchanged to the main view's toast.
        /// </summary>
        public void ShowBackupStartedToast(string message, bool withPrefix)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            InvokeOnMainThread(() =>
            {
                if (!IsOpen)
                {
                    return;
                }

                if (ViewController is DriveMainViewController mainViewController)
                {
                    mainViewController.View.ShowOrRefreshBackupStartedToastView(message, withPrefix);
                }
            });
        }

        public void ShowGlobalToggleToast(string message)
        {
            if (message == null)
            {
                throw new ArgumentNullException(nameof(message));
            }
            InvokeOnMainThread(() =>
            {
                if (!IsOpen)
                {
                    return;
                }

                if (ViewController is DriveMainViewController mainViewController)
                {
                    mainViewController.View.ShowOrRefreshGlobalToggleToastView(message);
                }
            });
        }

        /// <summary>
        /// The sync banner and the navigation item are hidden together in one main-thread block.
        /// </summary>
        public void HideSyncBannerAndNavItem()
        {
            InvokeOnMainThread(() =>
            {
                if (!IsOpen)
                {
                    return;
                }

                if (ViewController is DriveMainViewController mainViewController)
                {
                    mainViewController.View.SetSyncToBackupMigrationBannerVisibility(false);
                    mainViewController.View.HideSyncFromNavMenu();
                }
            });
        }

        /// <inheritdoc />

        public IObservable<string> PickNode()
        {
            // Completes with no value if the window is closed or has no picker, so subscribers
            // always get a terminal signal in those cases. It keeps the pick (or the completion)
            // for the caller, who subscribes only once this returns, after the main thread ran.
            var pickObservable = new AsyncSubject<string>();

            InvokeOnMainThread(() =>
            {
                if (!IsOpen)
                {
                    pickObservable.OnCompleted();

                    return;
                }

                // The null-conditional also covers the case where no view model exists yet.
                if (ViewModel?.BackupScreenViewModel.PickerViewModel == null)
                {
                    pickObservable.OnCompleted();

                    return;
                }

                if (ViewController is DriveMainViewController mainViewController)
                {
                    // The picker's task is converted to an observable, so its value, error or
                    // completion flows into the AsyncSubject.
                    mainViewController.View.ShowPicker(ViewModel.BackupScreenViewModel.PickerViewModel).ToObservable()
                        .Subscribe(pickObservable);
                }
            });

            return pickObservable;
        }

        public void BeginSheet(NSWindow window, DriveWindowLaunchSource launchSource = DriveWindowLaunchSource.Unknown)
        {
            if (window == null)
            {
                throw new ArgumentNullException(nameof(window));
            }
            // Opens the window first when closed, so the sheet has a parent. InternalShow is
            // queued on the main thread, so the sheet is begun there after it; while signed out
            // no window exists and no sheet is begun.
            if (!IsOpen)
            {
                InvokeOnMainThread (() =>
                {
                    // A window opened for a sheet always starts on the Backup screen with the All
                    // filter.
                    InternalShow (new DriveWindowParams() {
                        InitialScreen = Screen.Backup,
                        LaunchSource = launchSource,
                        TransferItemFilter = TransferItemFilter.All
                    });
                    WindowController?.Window.BeginSheet(window, (e) => { });
                });
                return;
            }

            // When the window is already open, the sheet is begun at once on the caller's thread;
            // the completion handler ignores the result.
            WindowController.Window.BeginSheet(window, (e) => { });
        }
        #endregion
    }
}
