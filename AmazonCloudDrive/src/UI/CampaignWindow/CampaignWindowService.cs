/*
 * Shows the campaign window for a URL and exposes the window's lifetime as a Task<bool>. ShowAsync
 * creates a new completion source and queues InternalShow(url) on the main thread. While the
 * window controller, view controller and view model are all unset, InternalShow builds them, loads
 * the view's request, sizes and centres the window and registers two close observers; on every
 * call it records metrics and brings the window to the front. The task completes with true when
 * the window closes, when the view posts its timeout notification, or when a bad URL, a missing
 * file or a failed cookie call is caught.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

using AppKit;
using Foundation;

using JetBrains.Annotations;

using Serilog.Events;

using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;


using UIExtensions = Amazon.CloudDrive.Helpers.UIExtensions;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace Amazon.CloudDrive.UI.CampaignWindow
{
    public class CampaignWindowService : WindowServiceBase<CampaignViewModel>, ICampaignWindowService
    {
        #region Fields

        /// <summary>
        /// Shared by ShowAsync, InternalShow's catch blocks and the close handler; each of these
        /// completes it with true.
        /// </summary>
        private TaskCompletionSource<bool> _campaignCompletion;
        /// <summary>
        /// Invoked like a delegate in InternalShow to produce a new view model whenever a window is
        /// built.
        /// </summary>
        private readonly LateBound<CampaignViewModel> _campaignViewModel;
        /// <summary>
        /// The two tokens are kept so that OnWindowCloseHandler can unregister both observers.
        /// </summary>
        private NSObject _windowCloseToken;
        private NSObject _viewCloseToken;

        #endregion

        #region Constructor

        public CampaignWindowService([NotNull] IEventService eventService, [NotNull] IDialogService dialogService, [NotNull] LateBound<CampaignViewModel> campaignViewModel)
            : base(dialogService, eventService)
        {
            if (eventService == null)
                throw new ArgumentNullException(nameof(eventService));
            if (dialogService == null)
                throw new ArgumentNullException(nameof(dialogService));
            if (campaignViewModel == null)
                throw new ArgumentNullException(nameof(campaignViewModel));

            _campaignViewModel = campaignViewModel;
        }

        #endregion

        #region Properties

        protected override string EventTag => "Campaign";

        #endregion

        #region Methods

        public Task<bool> ShowAsync([NotNull] string url)
        {
            if (url == null)
                throw new ArgumentNullException(nameof(url));

            // The source is created before the main-thread dispatch, so the returned task exists
            // even though the window has not been built yet.
            _campaignCompletion = new TaskCompletionSource <bool>();

            // AppKit window work has to run on the main thread; this call only queues it and
            // returns at once.
            BeginInvokeOnMainThread(() => InternalShow(url));

            return _campaignCompletion.Task ?? throw new InvalidOperationException();
        }

        [SuppressMessage("ReSharper", "CyclomaticComplexity", Justification = "Standard async error handling.")]
        private void InternalShow([NotNull] string url)
        {
            // Covers a call that did not come through ShowAsync, so the catch blocks and the close
            // handler have a source to complete.
            if (_campaignCompletion == null)
            {
                _campaignCompletion = new TaskCompletionSource<bool>();
            }

            try
            {
                // The window is built only when all three are unset; otherwise this call just
                // records metrics and brings the existing window forward.
                if (WindowController == null && ViewController == null && ViewModel == null)
                {
                    ViewModel = _campaignViewModel();

                    // Throws UriFormatException for a malformed url, which the catch blocks below
                    // handle.
                    ViewModel.CampaignUri = new Uri(url);
                    // The assignment triggers OnCampaignStateChanged only if None differs from the
                    // current value, and that handler takes no action for None.
                    ViewModel.State = CampaignState.None;

                    ViewController = new CampaignViewController(ViewModel);
                    WindowController = new NSWindowController
                    {
                        Window = new NSWindow
                        {
                            Title = Strings.clouddrive_desktop_title,
                            ContentView = ViewController.View,
                            StyleMask = NSWindowStyle.Titled | NSWindowStyle.Closable,
                            BackgroundColor = UIExtensions.BackgroundColor,
                        },
                    };

                    ((CampaignViewController)ViewController).View.LoadRequest();

                    // The frame's origin is replaced by Center on the next line, so only the 850
                    // by 595 size matters here.
                    WindowController.Window.SetFrame(new CoreGraphics.CGRect(0.0f, 0.0f, 850.0f, 595.0f), true);
                    WindowController.Window.Center();

                    // Passing the window as the sender limits the observer to this window's close
                    // notification.
                    _windowCloseToken = NSNotificationCenter.DefaultCenter.AddObserver(NSWindow.WillCloseNotification, OnWindowCloseHandler, WindowController.Window);

                    // The view's timeout goes through the same handler as a window close, so it
                    // also ends the task with true.
                    _viewCloseToken = NSNotificationCenter.DefaultCenter.AddObserver(CampaignView.CampaignViewTimeoutNotification, OnWindowCloseHandler, WindowController.Window.ContentView);
                }

                // These metrics are recorded on every show, including calls that only bring an
                // existing window forward.
                App.AddHealthMetric(HealthMetrics.WindowOpened.Campaign);
                App.AddBusinessMetric(BusinessMetrics.WindowOpened, 1L, EventTag);
                WindowController.Window.MakeKeyAndOrderFront(null);
                WindowController.Window.OrderFrontRegardless();
                WindowController.Window.MakeKeyWindow();
            }
            catch (UriFormatException uriException)
            {
                App.Logger.Error(uriException, "Error occured while trying to load campaign.");
                // The exception comes from the Uri constructor, before either controller is
                // created, so clearing the view model lets a later ShowAsync attempt a full
                // rebuild.
                ViewModel = null;
                // A load failure completes the task with the same true value as a normal close.
                _campaignCompletion.SetResult(true);
            }
#region File not exist exception handling
            catch (System.IO.FileNotFoundException noCampaignFileException)
            {
                App.Logger.Error(noCampaignFileException, "Error occured while trying to load campaign.");
                _campaignCompletion.SetResult(true);
            }
#endregion
#region Cookie not available exception handling
            catch (UserCookieServiceCallFailedException cookieException)
            {
                App.Logger.Error(cookieException, "Error occured while trying to access user's cookie.");
                _campaignCompletion.SetResult(true);
            }
            #endregion
        }

        /// <summary>
        /// The campaign needs its url, so it is shown through ShowAsync; a plain Show opens nothing.
        /// </summary>
        protected override void InternalShow()
        {
        }

        protected override void InternalClose()
        {
            WindowController?.Close();
        }

        protected override void OnWindowCloseHandler(NSNotification notification)
        {
            notification?.Dispose();
            NSNotificationCenter.DefaultCenter.RemoveObserver(_windowCloseToken);
            // TrySetResult is used because the source may already be complete, for example after a
            // catch block in InternalShow or an earlier notification.
            _campaignCompletion.TrySetResult(true);
            NSNotificationCenter.DefaultCenter.RemoveObserver(_viewCloseToken);
            base.OnWindowCloseHandler(notification);
        }

        #endregion
    }
}
