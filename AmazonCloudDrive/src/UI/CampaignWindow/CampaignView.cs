/*
 * Hosts a web campaign page in a WebView and links it to a CampaignViewModel. LoadRequest copies
 * the view model's user cookies into the shared cookie storage, then loads CampaignUri on the main
 * thread while a spinner shows until the load is committed. A script object registered as
 * PhotosClient lets the page push Launched, Closed or Complete into the view model's State. If
 * FinishedLoad has not fired when the timed load ends, CampaignViewTimeoutNotification is posted
 * with this view as sender. Navigation stays inside the view, while new-window requests are handed
 * to the workspace.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using AppKit;
using Amazon.Auth.Map.Services.Panda;

using WebKit;
using Foundation;
using CoreGraphics;

using ObjCRuntime;

using Splat;

namespace Amazon.CloudDrive.UI.CampaignWindow
{
    public class CampaignView : WebView
    {
        /// <summary>
        /// Name of the notification posted on the main thread, with this view as its object, when
        /// the page has not raised FinishedLoad by the time the timed load ends; observers register
        /// for this name.
        /// </summary>
        public static readonly NSString CampaignViewTimeoutNotification = new NSString("CampaignViewTimeout");

        CampaignViewModel _viewModel;

        public CampaignView(CampaignViewModel viewModel)
        {
            if (viewModel == null) throw new ArgumentNullException(nameof(viewModel), "[NullGuard] viewModel is null.");

            _viewModel = viewModel;
        }


        /// <summary>
        /// Nothing else starts the load, so this must be called after construction; every handler,
        /// the spinner and the load task are set up here, and each call adds another spinner and
        /// another set of handlers.
        /// </summary>
        public void LoadRequest()
        {
            var appSettings = Locator.Current.GetService<IAppSettings>();

            // Turns off back/forward history, so the view keeps no list of earlier pages.
            SetMaintainsBackForwardList(false);

            PolicyDelegate = new CampaignWebDelegate();

            CampaignCallbackObject callbackObject = new CampaignCallbackObject(_viewModel);
            // WebKit raises this for each new JavaScript context, such as after a page load, so
            // the object is registered again as window.PhotosClient each time the page is
            // replaced.
            this.DidCreateJavaScriptContext += (sender, e) =>
            {
                WindowScriptObject.SetValueForKey(callbackObject, new NSString("PhotosClient"));
            };

            var spinner = new NSProgressIndicator(new CGRect(409, 281, 32, 32));
            spinner.Indeterminate     = true;
            spinner.Style             = NSProgressIndicatorStyle.Spinning;
            // Hidden once stopped, so it disappears when CommitedLoad stops it.
            spinner.IsDisplayedWhenStopped = false;
            AddSubview(spinner);
            spinner.StartAnimation(this);

            this.CommitedLoad += (sender, e) =>
            {
                spinner.StopAnimation(this);
            };

            // Completed by either a failed or a finished load; TrySetResult keeps a second event
            // from throwing if both fire.
            TaskCompletionSource<bool> viewFrameLoadComplete = new TaskCompletionSource<bool>();
            this.FailedLoadWithError += (sender, e) =>
            {
                viewFrameLoadComplete.TrySetResult(true);
            };

            // Only FinishedLoad sets this flag, so a failed load also ends with the timeout
            // notification below.
            bool finishedLoad = false;
            this.FinishedLoad += (sender, e) =>
            {
                finishedLoad = true;
                viewFrameLoadComplete.TrySetResult(true);
            };

            CancellationTokenSource cancellationTokenSource = new CancellationTokenSource();

            Task loadFrameTask = new Task(
                async () =>
                {
                    // Any failure while fetching or storing cookies is swallowed; the finally
                    // block still loads the page, just without those cookies.
                    try
                    {
                        var cookies = await _viewModel.GetUserCookieAsync();
                        foreach (WebsiteCookie wsCookie in cookies)
                        {
                            var nsCookie = new NSHttpCookie(wsCookie.Name, wsCookie.Value, wsCookie.Path, wsCookie.Domain);                            
                            NSHttpCookieStorage.SharedStorage.SetCookie(nsCookie);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    finally
                    {
                        // The WebView is an AppKit view, so the request is handed to the main
                        // thread, because after the await this code may be running on a pool
                        // thread.
                        this.InvokeOnMainThread(() => MainFrame.LoadRequest(new NSUrlRequest(new NSUrl(_viewModel.CampaignUri.AbsoluteUri))));
                    }
                },
                cancellationTokenSource.Token);

            loadFrameTask.StartWithTimeout(viewFrameLoadComplete, TimeSpan.FromSeconds(appSettings.CampaignWindowTimeoutInSeconds))
                .ContinueWith(
                    t =>
                    {
                        // If the timed start returned before the cookie and load work ran to
                        // completion, that work's token is cancelled.
                        if (!loadFrameTask.IsCompleted)
                        {
                            cancellationTokenSource.Cancel();
                        }

                        if (!finishedLoad)
                        {
                            this.InvokeOnMainThread(
                                () => NSNotificationCenter.DefaultCenter.PostNotificationName((string)CampaignViewTimeoutNotification, this));
                        }
                    });
        }

        /// <summary>
        /// Allows every navigation inside the view and sends requests for new windows to the system
        /// instead.
        /// </summary>
        class CampaignWebDelegate : WebPolicyDelegate
        {
            public override void DecidePolicyForNavigation(WebView webView, NSDictionary actionInformation, NSUrlRequest request, WebFrame frame, NSObject decisionToken)
            {
                if (webView == null) throw new ArgumentNullException(nameof(webView), "[NullGuard] webView is null.");
                if (actionInformation == null) throw new ArgumentNullException(nameof(actionInformation), "[NullGuard] actionInformation is null.");
                if (request == null) throw new ArgumentNullException(nameof(request), "[NullGuard] request is null.");
                if (frame == null) throw new ArgumentNullException(nameof(frame), "[NullGuard] frame is null.");
                if (decisionToken == null) throw new ArgumentNullException(nameof(decisionToken), "[NullGuard] decisionToken is null.");

                WebView.DecideUse(decisionToken);
            }

            public override void DecidePolicyForNewWindow(WebView webView, NSDictionary actionInformation, NSUrlRequest request, string newFrameName, NSObject decisionToken)
            {
                if (webView == null) throw new ArgumentNullException(nameof(webView), "[NullGuard] webView is null.");
                if (actionInformation == null) throw new ArgumentNullException(nameof(actionInformation), "[NullGuard] actionInformation is null.");
                if (request == null) throw new ArgumentNullException(nameof(request), "[NullGuard] request is null.");
                if (newFrameName == null) throw new ArgumentNullException(nameof(newFrameName), "[NullGuard] newFrameName is null.");
                if (decisionToken == null) throw new ArgumentNullException(nameof(decisionToken), "[NullGuard] decisionToken is null.");

                // Opens the URL through NSWorkspace, so links that target a new window leave this
                // view and use the system's handler for that URL.
                NSWorkspace.SharedWorkspace.OpenUrl(request.Url);
            }
        }

        /// <summary>
        /// Bridge exposed to page script; each exported method sets the shared view model's State,
        /// which lets the page report its progress.
        /// </summary>
        class CampaignCallbackObject : NSObject
        {
            readonly CampaignViewModel _viewModel;

            const string campaignReadyCall = "campaignReady";
            const string closeCall = "close";
            const string completeCall = "complete";

            public CampaignCallbackObject(CampaignViewModel viewModel)
            {
                _viewModel = viewModel;
            }

            [Export(campaignReadyCall)]
            public void campaignReady()
            {
                _viewModel.State = CampaignState.Launched;
            }

            [Export(closeCall)]
            public void close()
            {
                _viewModel.State = CampaignState.Closed;
            }

            [Export(completeCall)]
            public void complete()
            {
                _viewModel.State = CampaignState.Complete;
            }

            [Export("isSelectorExcludedFromWebScript:")]
            public static bool IsSelectorExcludedFromWebScript(Selector selector)
            {
                // WebKit asks this for each selector; it returns false only for the three exported
                // names, which hides every other method of the object from script.
                return (selector.Name != closeCall) && (selector.Name != completeCall) && (selector.Name != campaignReadyCall);
            }

            [Export("webScriptNameForSelector:")]
            public static string WebScriptNameForSelector(Selector selector)
            {
                // Script-facing names stay identical to the selector names, so script calls
                // PhotosClient.close(), for example; returning null for anything else leaves the
                // default naming.
                if ((selector.Name == closeCall) || (selector.Name == completeCall) || (selector.Name == campaignReadyCall))
                {
                    return selector.Name;
                }

                return null;
            }
        }
    }
}
