using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{
    /// <summary>
    ///     The base of a window management service
    /// </summary>
    /// <typeparam name="TModel">A <see cref="ReactiveLiteObject"/> model for our <see cref="AppKit.NSViewController"/>.</typeparam>
    public abstract class WindowServiceBase<TModel> : WindowServiceCore<TModel>, IWindowService, IWindowServiceBase
        where TModel : ReactiveLiteObject
    {
        /// <summary>
        ///     Internal method for showing the window/dialog/panel.
        /// </summary>
        protected abstract void InternalShow();

        /// <summary>
        ///     Instantiate a window management service.
        /// </summary>
        /// <param name="dialogService">An <see cref="IDialogService"/> for our window.</param>
        /// <param name="eventService">An <see cref="IEventService"/> for buisness metrics and event pub/subbing.</param>
        protected WindowServiceBase(
            [NotNull] IDialogService dialogService,
            [NotNull] IEventService eventService) : base(dialogService, eventService)
        {
        }

        /// <summary>
        ///     Show the current window (on the main queue) & emit events/metrics accordingly.
        /// </summary>
        public virtual void Show()
        {
            // Startup-tagged windows are not counted in the metrics.
            if (EventTag != StartupTag)
            {
                App.AddBusinessMetric(BusinessMetrics.WindowOpened, 1, eventTag: EventTag);
            }

            // Show and publish together on the main thread, so the open event carries the model
            // InternalShow created and arrives after the window exists.
            BeginInvokeOnMainThread(() =>
            {
                InternalShow();
                EventService.Publish(new WindowOpenEvent(ViewModel?.GetHashCode()));
            });
        }
    }
}
