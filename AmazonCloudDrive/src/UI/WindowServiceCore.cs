using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services;
using Foundation;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{

    /// <summary>
    ///     The core of a window management service
    /// </summary>
    /// <typeparam name="TModel">A <see cref="ReactiveLiteObject"/> model for our <see cref="AppKit.NSViewController"/>.</typeparam>
    public abstract class WindowServiceCore<TModel> : NSObject
         where TModel : ReactiveLiteObject
    {
        /// <summary>
        ///     Constant to identify events that should not be counted.
        /// </summary>
        protected const string StartupTag = "Startup";

        /// <summary>
        ///     An <see cref="IDialogService" /> for our window.
        /// </summary>
        protected readonly IDialogService DialogService;

        /// <summary>
        ///     The <see cref="AppKit.NSWindowController" /> for our window.
        /// </summary>
        protected AppKit.NSWindowController WindowController;

        /// <summary>
        ///     The <see cref="AppKit.NSViewController" /> for our window.
        /// </summary>
        protected AppKit.NSViewController ViewController;

        /// <summary>
        ///     The <see cref="ReactiveLiteObject" /> for our <see cref="ViewController" />.
        /// </summary>
        protected TModel ViewModel;

        /// <summary>
        ///     The event service associated with events.
        /// </summary>
        protected IEventService EventService;

        /// <summary>
        ///     Tags the service to a metric event.
        /// </summary>
        protected abstract string EventTag { get; }

        /// <summary>
        ///     Internal method for closing the window/dialog/panel.
        /// </summary>
        protected abstract void InternalClose();

        /// <summary>
        ///     Instantiate a window management service.
        /// </summary>
        /// <param name="dialogService">An <see cref="IDialogService"/> for our window.</param>
        /// <param name="eventService">An <see cref="IEventService"/> for buisness metrics and event pub/subbing.</param>
        protected WindowServiceCore(
            [NotNull] IDialogService dialogService,
            [NotNull] IEventService eventService)
        {
            // No null checks here; the arguments are assumed non-null as annotated.
            DialogService = dialogService;
            EventService = eventService;
        }

        /// <summary>
        ///     Close the current windows on the main thread.
        /// </summary>
        public void Close()
        {
            BeginInvokeOnMainThread(InternalClose);
        }

        /// <summary>
        ///     Handle the closing of the current window; cleanup any lingering references, and disposes the associated
        ///     <see cref="ReactiveLiteObject" /> model.
        /// </summary>
        protected virtual void OnWindowCloseHandler(NSNotification notification)
        {
            // Published before ViewModel is cleared, so the hash matches the one sent at open.
            EventService.Publish(new WindowCloseEvent(ViewModel?.GetHashCode()));

            // The order is view controller, then model, then window, then window controller; each
            // is nulled so IsOpen turns false and a later Show builds fresh instances.
            ViewController?.Dispose();
            ViewController = null;

            ViewModel?.Dispose();
            ViewModel = null;

            WindowController?.Window?.Dispose();
            WindowController?.Dispose();
            WindowController = null;

            // Startup-tagged windows are left out of the close metric, matching the open side.
            if (EventTag != StartupTag)
            {
                App.AddBusinessMetric(BusinessMetrics.WindowClosed, 1, eventTag: EventTag);
            }
        }

        /// <summary>
        ///     A property reflecting the state of the window.
        /// </summary>
        public virtual bool IsOpen => WindowController != null;

        #region Dialog Helpers

        /// <summary>
        ///     Display a dialog modally
        /// </summary>
        public virtual Task<DialogResult> ShowModalDialog([NotNull] Func<IDialogService, Task<DialogResult>> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            // The action decides what the dialog shows; this only supplies the service.
            return action(DialogService);
        }

        /// <summary>
        ///     Display a dialog modally
        /// </summary>
        public virtual Task<bool> ShowModalDialog([NotNull] Func<IDialogService, Task<bool>> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            return action(DialogService);
        }

        /// <summary>
        ///     Display a dialog modally
        /// </summary>
        [CanBeNull]
        public virtual IReadOnlyCollection<string> ShowModalDialog(
            [NotNull] Func<IDialogService, IReadOnlyCollection<string>> action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }

            return action(DialogService);
        }

        #endregion
    }
}
