using System;
using AppKit;
using Foundation;
using JetBrains.Annotations;
using Serilog.Events;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.UI.Controls.WindowControls;

namespace Amazon.CloudDrive.UI.ActivityWindow
{
    /// <summary> Service responsible for displaying the Activity window. </summary>
    public class ActivityWindowService : WindowServiceBase<ActivityViewModel>, IActivityWindowService
    {
        /// <summary> Represents the event tag associated with logging the Activity Window events (From <see cref="WindowServiceBase{TViewModel}"/>). </summary>
        private const string ActivityWindowEventTag = "Activity";

        /// <summary> Represents the database to gather transfer activity from. </summary>
        private readonly IManualUploadDatabase _db;

        /// <summary> Represents the binding operations to help perform binds between viewmodels and UI elements. </summary>
        private readonly IBindingOperations _bindingOperations;

        /// <summary> Represents the incoming cloud drive event observable. </summary>
        private readonly IObservable<ICloudDriveEvent> _cloudDriveEvents;

        /// <summary> Represents the incoming transfer event observable. </summary>
        private readonly IObservable<ITransferEvent> _transferEvents;

        /// <summary> Represents the schedulers used to configure UI/Background threads when processing events. </summary>
        private readonly ISchedulers _schedulers;

        /// <summary> Represents the token of the observer for when the activity window closes. </summary>
        private NSObject _windowCloseObserver;

        /// <summary> Creates a new instance of the <see cref="ActivityWindowService"/> class. </summary>
        /// <param name="dialogService"> The required dialog service. </param>
        /// <param name="eventService"> The required event service. </param>
        /// <param name="db"> The required database. </param>
        /// <param name="bindingOperations">
        /// The required binding operations to help perform binds between viewmodels and UI elements.
        /// </param>
        /// <param name="cloudDriveEvents"> The required cloud drive event observable. </param>
        /// <param name="transferEvents"> The required transfer event observable. </param>
        /// <param name="schedulers"> The required schedulers. </param>
        public ActivityWindowService([NotNull] IDialogService dialogService,
                                     [NotNull] IEventService eventService,
                                     [NotNull] IManualUploadDatabase db,
                                     [NotNull] IBindingOperations bindingOperations,
                                     [NotNull] IObservable<ICloudDriveEvent> cloudDriveEvents,
                                     [NotNull] IObservable<ITransferEvent> transferEvents,
                                     [NotNull] ISchedulers schedulers) : base(dialogService, eventService)
        {
            // Every dependency is kept for building the viewmodel on demand, since nothing is
            // created until the window is first shown.
            _db = db;
            _bindingOperations = bindingOperations;
            _cloudDriveEvents = cloudDriveEvents;
            _transferEvents = transferEvents;
            _schedulers = schedulers;
        }

        /// <inheritdoc cref="WindowServiceBase{TViewModel}.EventTag"/>
        protected override string EventTag => ActivityWindowEventTag;

        /// <inheritdoc cref="DialogServiceBase{TView,TViewModel,TViewController}.InternalClose"/>
        protected override void InternalClose()
        {
            // Closing through the controller raises WillCloseNotification, which runs
            // OnWindowCloseHandler; the null check lets Close run before the window was ever
            // shown, and the closed metric is still recorded then.
            WindowController?.Close();
            App.AddBusinessMetric(BusinessMetrics.WindowClosed, 1L, ActivityWindowEventTag, null, null, LogEventLevel.Information);
        }

        /// <inheritdoc cref="DialogServiceBase{TView,TViewModel,TViewController}.InternalShow"/>
        protected override void InternalShow()
        {
            // Create the window using the specified viewmodel and view controller
            ViewModel = ViewModel ?? new ActivityViewModel(_db, _bindingOperations, _transferEvents, _cloudDriveEvents,  _schedulers);
            // The view controller is bound to the viewmodel present on first creation; since
            // neither is replaced while the other exists, they stay paired.
            ViewController = ViewController ?? new ActivityWindowViewController(ViewModel);

            // The ?? reuse keeps a second show from building a new window: the existing
            // controller, view controller and viewmodel are brought forward instead, so their
            // state survives between shows.
            WindowController = WindowController ?? new DriveThemedWindowController
            {
                Title = Strings.clouddrive_desktop_activitywindow_title,
                TitleColor = NSColor.White,
                BackgroundColor = UIExtensions.BackgroundColor,
                ContentViewController = ViewController,
                WindowStyle = NSWindowStyle.Closable,
                WindowFrame = new CoreGraphics.CGRect(0, 0, 550, 391)
            };

            // Send health metric that we've opened this.
            App.AddHealthMetric(HealthMetrics.WindowOpened.Activity, 1L, null, LogEventLevel.Information);

            // Add observer for when the activity window closes
            if (_windowCloseObserver != null)
            {
                NSNotificationCenter.DefaultCenter.RemoveObserver(_windowCloseObserver);
            }
            _windowCloseObserver = NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification,
                                                           OnWindowCloseHandler, WindowController.Window);

            // Center the window and bring it to the front.
            WindowController.Window.Center();
            WindowController.Window.MakeKeyAndOrderFront(null);
            // MakeKeyAndOrderFront alone does not raise the window above other applications when
            // this app is not active; OrderFrontRegardless brings it to the front in that case
            // too.
            WindowController.Window.OrderFrontRegardless();
        }

        /// <summary> Tears down the window after close. </summary>
        /// <param name="notification"> The notification that is triggered once the window closes. </param>
        protected override void OnWindowCloseHandler(NSNotification notification)
        {
            // The notification is disposed before the base handler receives it, so the base
            // handler must not read from it.
            notification?.Dispose();

            // If we don't actually have a window at the point of closing then something went really wrong here
            if (WindowController?.Window is { })
            {
                // The observer is removed by the token returned when it was added in InternalShow;
                // without this, a reopened window would add a second observer and the close
                // handler would run twice.
                if (_windowCloseObserver != null)
                {
                    NSNotificationCenter.DefaultCenter.RemoveObserver(_windowCloseObserver);
                    _windowCloseObserver = null;
                }
            }

            // The base handler runs after the observer is removed, so its teardown happens with no
            // close observer still attached to this window.
            base.OnWindowCloseHandler(notification);
        }
    }
}
