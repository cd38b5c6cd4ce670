using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Events;
using CoreFoundation;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI
{
    /// <summary>
    ///     A service which manages the window services lifecycle
    /// </summary>
    public class WindowManager : IWindowManager, IDisposable
    {
        /// <summary>
        /// Tracks open windows by view-model hash codes; two windows whose models hash alike count
        /// as one.
        /// </summary>
        private readonly IEnumerable<IWindowServiceBase> _windowServices;
        /// <summary>
        /// The handlers below mutate this set without a lock, so the event stream must not deliver
        /// open and close events concurrently.
        /// </summary>
        private readonly ISet<int?> _openedWindows;
        private readonly CompositeDisposable _scope;

        /// <summary>
        ///     Instantiate a <see cref="WindowManager"/>
        /// </summary>
        public WindowManager(
            [NotNull] IReadOnlyCollection<IWindowServiceBase> windowServices,
            [NotNull] IObservable<ICloudDriveEvent> events)
        {
            if (windowServices == null)
            {
                throw new ArgumentNullException(nameof(windowServices));
            }
            if (events == null)
            {
                throw new ArgumentNullException(nameof(events));
            }

            _scope = new CompositeDisposable();
            _openedWindows = new HashSet<int?>();
            _windowServices = windowServices;

            // Remove before HideDockIcon, because HideDockIcon stays visible while the set is
            // still non-empty.
            events.OfType<WindowCloseEvent>()
                .Subscribe(x =>
                {
                    if (x.Identifier.HasValue)
                    {
                        _openedWindows.Remove(x.Identifier.Value);
                    }
                    HideDockIcon();
                })
                .WithScope(_scope);

            // Add before ShowDockIcon so that a close arriving next sees the window counted.
            events.OfType<WindowOpenEvent>()
                .Subscribe(x =>
                {
                    if (x.Identifier.HasValue)
                    {
                        _openedWindows.Add(x.Identifier.Value);
                    }
                    ShowDockIcon();
                })
                .WithScope(_scope);
        }

        /// <summary>
        ///     Close all opened windows and activate the (mac application) hidden dock icon
        /// </summary>
        public void CloseAll()
        {
            // Cleared first so HideDockIcon below is not blocked by windows whose close events
            // arrive later.
            _openedWindows.Clear();

            _windowServices.ToList().ForEach(w => w.Close());

            HideDockIcon();
        }

        /// <summary>
        ///     A safety precaution in case the <see cref="WindowServiceCore{TModel}.WindowController" /> can or will fail to
        ///     activate the window.
        /// </summary>
        public void ShowDockIcon()
        {
            // Activation policy is AppKit state and must change on the main queue; Regular puts
            // the app in the dock and activating brings its windows forward.
            DispatchQueue.MainQueue.DispatchAsync(() =>
            {
                AppKit.NSApplication.SharedApplication.ActivationPolicy = AppKit.NSApplicationActivationPolicy.Regular;
                AppKit.NSApplication.SharedApplication.ActivateIgnoringOtherApps(true);
            });
        }

        /// <summary>
        ///     A safety precaution to close the (mac application) hidden dock icon
        /// </summary>
        public void HideDockIcon()
        {
            // Keeps the dock icon while any tracked window remains open.
            if (IsAnyWindowOpen)
            {
                return;
            }

            // Accessory removes the dock icon without quitting the app.
            DispatchQueue.MainQueue.DispatchAsync(() => AppKit.NSApplication.SharedApplication.ActivationPolicy = AppKit.NSApplicationActivationPolicy.Accessory);
        }

        /// <summary>
        ///     Forget the opened windows and dispose any observable scope
        /// </summary>
        public void Dispose()
        {
            _scope.Dispose();
            _openedWindows.Clear();
        }

        /// <summary>
        /// Counts only windows whose open event carried an identifier.
        /// </summary>
        public bool IsAnyWindowOpen => _openedWindows.Any();
    }
}
