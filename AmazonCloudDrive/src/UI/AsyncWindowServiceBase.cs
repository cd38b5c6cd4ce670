using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services;
using Foundation;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{
    /// <summary>
    ///     The base of a window management service
    /// </summary>
    /// <typeparam name="TModel">A <see cref="ReactiveLiteObject"/> model for our <see cref="AppKit.NSViewController"/>.</typeparam>
    public abstract class AsyncWindowServiceBase<TParam, TModel> : WindowServiceCore<TModel>, IAsyncWindowService<TParam>, IWindowServiceBase
        where TModel : ReactiveLiteObject
    {
        /// <summary>
        ///     A task completion source for awaiting windows/dialogs/panels closure.
        /// </summary>
        private TaskCompletionSource<bool> _tcs;

        /// <summary>
        ///     A dialog lock.
        /// </summary>
        private readonly object _dialogLock = new object();

        /// <summary>
        ///     Internal method for showing the window/dialog/panel.
        /// </summary>
        protected abstract void InternalShow(TParam param);

        /// <summary>
        ///     Instantiate a window management service.
        /// </summary>
        /// <param name="dialogService">An <see cref="IDialogService"/> for our window.</param>
        /// <param name="eventService">An <see cref="IEventService"/> for buisness metrics and event pub/subbing.</param>
        protected AsyncWindowServiceBase(
            [NotNull] IDialogService dialogService,
            [NotNull] IEventService eventService) : base(dialogService, eventService)
        {
        }

        /// <summary>
        ///     Show the current window (on the main queue) & emit events/metrics accordingly given a paramater context.
        /// </summary>
        public void Show([NotNull] TParam param)
        {
            // A null param throws here, before anything is queued.
            if (param == null)
            {
                throw new ArgumentNullException(nameof(param));
            }

            BeginInvokeOnMainThread(() =>
            {
                InternalShow(param);
                EventService.Publish(new WindowOpenEvent(ViewModel?.GetHashCode()));
            });

            // Runs on the caller's thread right away, usually before the window is actually shown.
            RecordBusinessMetrics(param);
        }

        /// <summary>
        ///     Show the current window (on the main queue) & emit events/metrics accordingly given a paramater context while
        ///     awaiting the window closure.
        /// </summary>
        public Task ShowDialog([NotNull] TParam param)
        {
            if (param == null)
            {
                throw new ArgumentNullException(nameof(param));
            }

            // The lock pairs with OnWindowCloseHandler so that a dialog opening and a close
            // completing cannot interleave on _tcs.
            lock (_dialogLock)
            {
                // If the window is already up, callers share the pending task instead of opening a
                // second dialog; param is ignored in that case.
                if (WindowController != null && ViewController != null)
                {
                    // When the window was opened through Show rather than ShowDialog, a task
                    // source is created here so the close handler completes it.
                    return (_tcs ?? (_tcs = new TaskCompletionSource<bool>())).Task;
                }

                _tcs = _tcs ?? new TaskCompletionSource<bool>();

                // Show only queues the work, so both controllers are still null on return; a
                // second call before the main thread runs shares the pending task.
                Show(param);

                return _tcs.Task;
            }
        }

        /// <summary>
        ///     Record business metrics; should be used in conjunction with showing the window..
        /// </summary>
        protected virtual void RecordBusinessMetrics(TParam param)
        {
            if (EventTag != StartupTag)
            {
                App.AddBusinessMetric(BusinessMetrics.WindowOpened, 1, eventTag: EventTag);
            }
        }

        /// <summary>
        ///     Close the current window (on the main queue) & emit an event accordingly.
        /// </summary>
        protected override void OnWindowCloseHandler(NSNotification notification)
        {
            lock (_dialogLock)
            {
                // Completes the awaiting ShowDialog callers before cleanup; SetResult throws if
                // this source already completed.
                _tcs?.SetResult(true);
                _tcs = null;

                base.OnWindowCloseHandler(notification);
            }
        }
    }
}
