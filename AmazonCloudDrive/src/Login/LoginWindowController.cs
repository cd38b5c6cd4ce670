/*
 * Builds and runs the sign-in window: a welcome panel on the left and, on the right, a container
 * that stacks a web view, a loading spinner, a no-network panel and a back panel. Refresh must be
 * called first. It creates the policy delegate that InitWebView attaches, lays out the views, and
 * loads the sign-in URL after placing two metadata cookies in the shared cookie store. Network
 * availability changes either show the no-network panel or reload the page. Web view load events
 * hide the spinner and track whether the last load succeeded, and LoginCompletion awaits the
 * delegate's authorization result.
 */
using System.Runtime.InteropServices;
using System;
using System.Threading.Tasks;
using System.Reactive.Linq;

using Amazon.Auth.Map;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Authentication;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.Diagnostics;

using AppKit;
using CoreAnimation;
using CoreGraphics;
using Foundation;
using ObjCRuntime;
using WebKit;

namespace Amazon.CloudDrive.Login
{
    public class LoginWindowController(
        IAuthPortalUrl authPortalUrl,
        INetworkDetector networkDetector,
        IFraudMetadata fraudMetadata,
        IWebCookieManager webCookieManager,
        IMAPMetadata mapMetadata,
        IAppShutdown appShutdown,
        UrlForAuthCode urlForAuthCode
    ) : NSWindowController(new NSWindow()) // built in code: InitLoginViews lays out this window
    {
        private readonly IAuthPortalUrl _authPortalUrl = authPortalUrl;
        private readonly INetworkDetector _networkDetector = networkDetector;
        private readonly IFraudMetadata _fraudMetadata = fraudMetadata;
        private readonly IWebCookieManager _webCookieManager = webCookieManager;
        private readonly IMAPMetadata _mapMetadata = mapMetadata;
        private readonly IAppShutdown _appShutdown = appShutdown;
        private readonly UrlForAuthCode _urlForAuthCode = urlForAuthCode;
        /// <summary>
        /// Created only in Refresh and null until then. Both the web view's policy delegate and
        /// LoginCompletion depend on Refresh having run.
        /// </summary>
        private LoginWebPolicyDelegate _loginWebPolicyDelegate;

        private WebView _webView;
        private NSView _noNetworkView;
        private NSView _backButtonContainerView;
        private NSTextView _backButton;
        private NSView _loadingView;
        private NSView _authPortalWindowContainer;
        private NSView _authPortalWelcomeView;
        private NSImageView _backButtonImageContainerView;

        /// <summary>
        /// Set to true after a finished load and to false after a load failure, a provisional
        /// failure or an offline notice. An online notice that arrives while this is true is
        /// ignored, so a working page is not reloaded.
        /// </summary>
        private bool _lastWebViewRequestWasASuccess;

        private void CleanupCookies()
        {
            _ = _webCookieManager.DeleteAllCookies().Wait(1000);
        }

        /// <summary>
        /// Each Init step feeds the next: the container's frame, 380 by 528 at x 500, sizes the
        /// no-network, loading and web views.
        /// </summary>
        public void InitLoginViews()
        {
            Window.Title = Strings.clouddrive_desktop_title;
            Window.ReleasedWhenClosed = true;
            Window.StyleMask = NSWindowStyle.Closable | NSWindowStyle.Titled | NSWindowStyle.Miniaturizable;
            Window.SetContentSize(LoginConstants.AuthPortalWindowSize);
            Window.Identifier = "LoginView";
            InitAuthPortalWelcomeView();
            InitAuthPortalContainerView();
            InitNoNetworkView(_authPortalWindowContainer.Frame);
            InitLoadingView(_authPortalWindowContainer.Frame);
            InitWebView(_authPortalWindowContainer.Frame);
            InitBackButtonContainerView();
            // Subviews are added in the order web view, loading, no-network, back panel. Later
            // ones draw over earlier ones, so the no-network panel covers the spinner.
            _authPortalWindowContainer.AddSubview(_webView);
            _authPortalWindowContainer.AddSubview(_loadingView);
            _authPortalWindowContainer.AddSubview(_noNetworkView);
            _authPortalWindowContainer.AddSubview(_backButtonContainerView);
            // Create new content view from the window's frame, with a layer.
            Window.ContentView = new NSView(Window.Frame)
            {
                WantsLayer = true,
                CanDrawSubviewsIntoLayer = true,
            };
            Window.ContentView.AddSubview(_authPortalWelcomeView);
            Window.ContentView.AddSubview(_authPortalWindowContainer);
            // The window starts with the panel hidden and the web view filling the container.
            // FinishedLoad decides later whether to show the panel.
            HideBackButton(_authPortalWindowContainer.Frame);
            // Closing the login window quits the whole app through IAppShutdown.
            Window.WindowShouldClose += HandleShouldClose;

            // Each availability change goes to NetworkDetector_AvailabilityChanged. The returned
            // subscription is not kept.
            _ = _networkDetector.Subscribe(NetworkDetector_AvailabilityChanged);
            //No need to check connection but need it to restart if we connection drops.
            _ = _networkDetector.CheckAvailabilityAsync();
        }

        private void InitAuthPortalWelcomeView()
        {
            // The ??= operator keeps an existing welcome view if InitLoginViews runs again.
            _authPortalWelcomeView ??= WelcomeView.CreateView();
        }

        private void InitAuthPortalContainerView()
        {
            _authPortalWindowContainer = new NSView();
            _authPortalWindowContainer.SetFrameOrigin(LoginConstants.AuthPortalContainerLocation);
            _authPortalWindowContainer.SetFrameSize(LoginConstants.AuthPortalContainerSize);
            _authPortalWindowContainer.SetBackgroundColor(LoginConstants.Background);
        }

        private void InitNoNetworkView(CGRect windowRec)
        {
            _noNetworkView = new(windowRec);
            _noNetworkView.SetFrameOrigin(CGPoint.Empty);
            _noNetworkView.SetFrameSize(LoginConstants.AuthPortalContainerSize);
            _noNetworkView.Hidden = true;
            _noNetworkView.SetBackgroundColor(LoginConstants.Background);

            // The alert icon is optional. When the image resource is missing, the panel is laid
            // out with only the title, description and button.
            var resourcePath = NSBundle.MainBundle.PathForImageResource(LoginConstants.NoNetworkAlertIconName);
            NSImageView iconImageView = null;
            if (resourcePath != null)
            {
                var alertIconImg = new NSImage(resourcePath)
                {
                    Size = LoginConstants.NoNetworkAlertIconSize
                };
                iconImageView = new()
                {
                };
                iconImageView.SetFrameSize(LoginConstants.NoNetworkAlertIconSize);
                iconImageView.SetBackgroundColor(NSColor.Clear.CGColor);
                iconImageView.Image = alertIconImg;
            }
            NSTextView titleLbl = new()
            {
            };
            titleLbl.SetFrameSize(new CGSize(windowRec.Width * 0.9f, 50f));
            titleLbl.Editable = false;
            titleLbl.Selectable = false;
            titleLbl.Alignment = NSTextAlignment.Center;
            titleLbl.TextColor = LoginConstants.NoNetworkAuthPortalTitleTextColor;
            titleLbl.Font = NSFont.FromFontName(LoginConstants.HelveticaNeue, 16);
            titleLbl.Value = Strings.clouddrive_desktop_login_ui_no_network_heading;
            titleLbl.SizeToFit();



            var descLbl = new NSTextView();
            descLbl.SetFrameSize(new CGSize(windowRec.Width * 0.9f, 50f));
            descLbl.Editable = false;
            descLbl.Selectable = false;
            // Styling is applied as TextStorage attributes over the whole string range, so the
            // 7-point line spacing and centering reach every wrapped line of the description.
            descLbl.TextStorage.SetString(new NSMutableAttributedString(Strings.clouddrive_desktop_login_ui_no_network_description));
            NSRange descLblRange = new(0, descLbl.TextStorage.Length);
            NSMutableParagraphStyle descParaStyle = new() { LineSpacing = 7f, Alignment = NSTextAlignment.Center };
            descLbl.TextStorage.AddAttribute(NSStringAttributeKey.ParagraphStyle, descParaStyle, descLblRange);
            descLbl.TextStorage.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName(LoginConstants.HelveticaNeue, 13), descLblRange);
            descLbl.TextStorage.AddAttribute(NSStringAttributeKey.ForegroundColor, LoginConstants.NoNetworkAuthPortalDescTextColor, descLblRange);

            descLbl.SizeToFit();

            // The KeyEquivalent lets the Return key press this button.
            var retryBtn = new NSButton
            {
                Title = Strings.clouddrive_desktop_login_ui_retry_button,
                BezelStyle = NSBezelStyle.ShadowlessSquare,
                KeyEquivalent = "\r",
            };

            retryBtn.SizeToFit();
            retryBtn.Target = this;
            // This selector string must match the Export name on NoNetwork_Retry, or the click
            // reaches no method.
            retryBtn.Action = new Selector("NoNetwork_Retry:");

            // The heights of all parts are summed to center the stack vertically. The gaps between
            // parts are added later and are not counted here.
            var totalHeight = descLbl.Frame.Height + titleLbl.Frame.Height + retryBtn.Frame.Height;
            if (iconImageView != null)
            {
                totalHeight += iconImageView.Frame.Height;
            }


            // The view's origin is bottom-left and Bottom is the frame's Y plus its height, so the
            // stack builds upward: the button, then the description 20 above it, the title 10
            // above that, and the icon 15 above the title. For a 528-high panel and a total of
            // 200, the button's Y is (528 - 200) / 2 = 164.
            retryBtn.SetFrameOrigin(new CGPoint((windowRec.Width - retryBtn.Frame.Width) / 2, (windowRec.Height - totalHeight) / 2));
            descLbl.SetFrameOrigin(new CGPoint(windowRec.Width * 0.05f, retryBtn.Frame.Bottom + 20));
            titleLbl.SetFrameOrigin(new CGPoint(descLbl.Frame.Left, descLbl.Frame.Bottom + 10));
            if (iconImageView != null)
            {
                iconImageView.SetFrameOrigin(new CGPoint((windowRec.Width - iconImageView.Frame.Width) / 2, titleLbl.Frame.Bottom + 15));
                _noNetworkView.AddSubview(iconImageView);
            }
            _noNetworkView.AddSubview(titleLbl);
            _noNetworkView.AddSubview(descLbl);
            _noNetworkView.AddSubview(retryBtn);
        }

        private void InitLoadingView(CGRect windowRec)
        {
            // The network handler shows this view before a reload, and FinishedLoad hides it
            // again. The spinner animates from creation, so unhiding the view is enough.
            _loadingView = new(windowRec);
            _loadingView.SetFrameOrigin(CGPoint.Empty);
            _loadingView.SetFrameSize(LoginConstants.AuthPortalContainerSize);
            _loadingView.Hidden = true;
            _loadingView.SetBackgroundColor(LoginConstants.Background);

            var progressIndicator = new NSProgressIndicator()
            {
                Style = NSProgressIndicatorStyle.Spinning,
                Hidden = false,
                IsDisplayedWhenStopped = true,
                Indeterminate = true,
                UsesThreadedAnimation = true,
            };
            progressIndicator.StartAnimation(null);
            // Center progress indicator
            progressIndicator.SizeToFit();
            // Centered in the 380 by 528 frame: a 32-point spinner, for example, lands at (174,
            // 248).
            progressIndicator.SetFrameOrigin(new CGPoint((windowRec.Width - progressIndicator.Frame.Width) / 2, (windowRec.Height - progressIndicator.Frame.Height) / 2));

            _loadingView.AddSubview(progressIndicator);
        }

        private void InitWebView(CGRect windowRec)
        {
            _webView = new()
            {
            };
            _webView.SetFrameOrigin(CGPoint.Empty);
            _webView.SetFrameSize(windowRec.Size);
            // This reads the delegate created in Refresh, which has to exist before this line
            // runs.
            _webView.PolicyDelegate = _loginWebPolicyDelegate;
            // Every load failure clears the success flag, so the next online notice reloads the
            // page. Only this handler also logs the error and records metrics.
            _webView.FailedLoadWithError += (sender, e) =>
            {
                var exception = new NSErrorException(e.Error);
                App.Logger.Fatal(exception, "Failed to load auth portal");
                App.AddHealthMetric(HealthMetrics.Fatal.LoginPageLoad);
                App.AddBusinessMetric(BusinessMetrics.LoginScreenLoadFailed);
                _lastWebViewRequestWasASuccess = false;
            };
            _webView.FailedProvisionalLoad += (sender, e) =>
            {
                _lastWebViewRequestWasASuccess = false;
            };
            _webView.FinishedLoad += (sender, e) =>
            {
                // The back panel is shown on every page except one whose URL contains /ap/signin.
                ToggleBackButtonVisibility(_authPortalWindowContainer.Frame, e.ForFrame.WebView.MainFrameUrl);
                _loadingView.Hidden = true;
                _lastWebViewRequestWasASuccess = true;
            };
            // Use moblieUA, since Auth portal does not work on desktop Chrome
            _webView.CustomUserAgent = "Mozilla/5.0 (Linux; Android 4.4; Nexus 5 Build/_BuildID_) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/30.0.0.0 Mobile Safari/537.36";
        }

        private void InitBackButtonContainerView()
        {
            _backButtonContainerView = new NSView();
            _backButtonContainerView.SetFrameOrigin(CGPoint.Empty);
            _backButtonContainerView.SetFrameSize(LoginConstants.BackPanelSize);
            _backButtonContainerView.SetBackgroundColor(LoginConstants.BackPanelBackgroundColor.CGColor);

            // Draws a one-point line along the panel's top edge. With the 40-high panel, the
            // layer's Y is 39.
            var middleBorderLayer = new CALayer()
            {
                BorderColor = LoginConstants.BackPanelBorderColor.CGColor,
                BorderWidth = 1,
                Frame = new CGRect(0, _backButtonContainerView.Frame.Height - 1, _backButtonContainerView.Frame.Width, 1),
            };
            _backButtonContainerView.Layer.AddSublayer(middleBorderLayer);
            // Both constructors read the panel's height, so they must run after its frame is set.
            ConstructBackButtonImage();

            ConstructBackButton();

            if (_backButtonImageContainerView != null)
            {
                _backButtonContainerView.AddSubview(_backButtonImageContainerView);
            }
            _backButtonContainerView.AddSubview(_backButton);
        }

        private void ToggleBackButtonVisibility(CGRect windowRec, string url)
        {
            // Dispatched to the main thread, where AppKit view changes are made.
            BeginInvokeOnMainThread(() =>
            {
                if (_backButtonContainerView != null)
                {
                    if (url.ToLower().Contains(LoginConstants.AuthPortalSignInUrlPart))
                    {
                        HideBackButton(windowRec);
                    }
                    else
                    {
                        ShowBackButton(windowRec);
                    }
                }
            });
        }

        private void ConstructBackButtonImage()
        {

            var resourcePath = NSBundle.MainBundle.PathForImageResource(LoginConstants.BackButtonImageName);
            if (resourcePath != null)
            {
                var backImgContainer = new NSImageView();
                backImgContainer.SetFrameSize(LoginConstants.BackButtonImageSize);
                // Centered vertically in the 40-point panel: 40 / 2 - 11 / 2 = 14.5.
                backImgContainer.SetFrameOrigin(new CGPoint(14, _backButtonContainerView.Frame.Height / 2 - backImgContainer.Frame.Height / 2));
                backImgContainer.SetBackgroundColor(LoginConstants.BackPanelBackgroundColor.CGColor);
                //resize already happen in png itself.`NSImage.ByReferencingFile()` return Image with size 0x0
                backImgContainer.Image = new NSImage(resourcePath);
                backImgContainer.ImageAlignment = NSImageAlignment.Left;
                _backButtonImageContainerView = backImgContainer;
            }
        }

        private void ConstructBackButton()
        {
            _backButton = new NSTextView
            {
                Editable = false,
            };
            _backButton.TextStorage.SetString(new NSMutableAttributedString(Strings.clouddrive_desktop_login_back_button));
            NSRange backButtonLblRange = new(0, _backButton.TextStorage.Length);
            NSMutableParagraphStyle backButtonParaStyle = new() { Alignment = NSTextAlignment.Left };
            _backButton.TextStorage.AddAttribute(NSStringAttributeKey.ParagraphStyle, backButtonParaStyle, backButtonLblRange);
            _backButton.TextStorage.AddAttribute(NSStringAttributeKey.BackgroundColor, LoginConstants.BackPanelBackgroundColor, backButtonLblRange);
            _backButton.TextStorage.AddAttribute(NSStringAttributeKey.ForegroundColor, LoginConstants.BackButtonTextColor, backButtonLblRange);
            _backButton.TextStorage.AddAttribute(NSStringAttributeKey.Font, NSFont.FromFontName(LoginConstants.HelveticaFont, LoginConstants.BackButtonTextSize), backButtonLblRange);
            // An empty link over the whole text makes the label clickable and raises LinkClicked.
            // LinkTextAttributes keeps the link color and gives it a pointing-hand cursor.
            _backButton.TextStorage.AddAttribute(NSStringAttributeKey.Link, NSString.Empty, backButtonLblRange);
            var dict = new NSStringAttributes { ForegroundColor = LoginConstants.BackButtonTextColor, Cursor = NSCursor.PointingHandCursor }.Dictionary;
            _backButton.LinkTextAttributes = dict;
            _backButton.DrawsBackground = false;
            _backButton.SetFrameSize(LoginConstants.BackPanelSize);
            // The frame height is still the full 40 here, so Y works out to 40 / 2 - 40 / 2 = 0.
            // SizeToFit runs after this line.
            _backButton.SetFrameOrigin(new CGPoint(26, _backButtonContainerView.Frame.Height / 2 - _backButton.Frame.Height / 2));
            _backButton.SizeToFit();
            _backButton.LinkClicked += BackButtonClickedHandler;
        }

        private void ShowBackButton(CGRect windowRec)
        {
            _backButtonContainerView.Hidden = false;
            if (_webView != null)
            {
                // The panel sits at the bottom of the container, so the web view moves up and
                // shrinks by the panel height. With the container at Y 0, the web view goes to Y
                // 40 with height 528 - 40 = 488.
                _webView.SetFrameOrigin(new CGPoint(0, windowRec.Y + _backButtonContainerView.Frame.Height));
                _webView.SetFrameSize(new CGSize(windowRec.Width, windowRec.Height - _backButtonContainerView.Frame.Height));
            }
        }

        private void HideBackButton(CGRect windowRec)
        {
            _backButtonContainerView.Hidden = true;
            if (_webView != null)
            {
                _webView.SetFrameOrigin(CGPoint.Empty);
                _webView.SetFrameSize(windowRec.Size);
            }
        }

        private void WebView_LoadRequest()
        {
            // The cookies go into the shared store before the request is made, so the load of the
            // sign-in URL can send them.
            SetCookie(_fraudMetadata.GetCookie());
            SetCookie(_mapMetadata.GetCookie());
            // Loads the full sign-in URL every time, which is also how the back button returns to
            // the start.
            _webView.MainFrame.LoadRequest(new NSUrlRequest(new NSUrl(_urlForAuthCode.FullUrl)));
        }

        private void SetCookie(Amazon.Auth.Map.Services.Panda.WebsiteCookie cookie)
        {
            var nsCookie = new NSHttpCookie(cookie.Name, cookie.Value, cookie.Path, cookie.Domain);
            NSHttpCookieStorage.SharedStorage.SetCookie(nsCookie);
        }

        private void NetworkDetector_AvailabilityChanged(NetworkAvailabilityEventArgs e)
        {
            // An online notice after a successful load changes nothing. Every other event shows
            // the spinner and then either reloads or shows the no-network panel.
            if (e.IsAvailable && _lastWebViewRequestWasASuccess)
            {
                return;
            }
            BeginInvokeOnMainThread(() =>
            {
                // While offline, the no-network panel covers the spinner because it was added
                // after the loading view.
                _noNetworkView.AlphaValue = (NFloat)(e.IsAvailable ? 0f : 255f);
                _noNetworkView.Hidden = e.IsAvailable;
                _loadingView.Hidden = false;

                if (e.IsAvailable)
                {
                    WebView_LoadRequest();
                }
                else
                {
                    // Clearing the flag makes the next online notice reload, even if a page had
                    // loaded before.
                    _lastWebViewRequestWasASuccess = false;
                }
            });
        }

        public bool HandleShouldClose(NSObject param)
        {
            ArgumentNullException.ThrowIfNull(param, nameof(param));
            // Returning true lets the window close while the app quits.
            _appShutdown.Quit();
            return true;
        }

        /// <summary>
        /// Returning true marks the link click as handled. Without a web view, false leaves the
        /// click unhandled.
        /// </summary>
        private bool BackButtonClickedHandler(NSTextView textView, NSObject link, nuint charIndex)
        {
            if (_webView != null)
            {
                WebView_LoadRequest();
                return true;
            }
            return false;
        }

        [Export("NoNetwork_Retry:")]
        private void NoNetwork_Retry(NSButton sender)
        {
            // The check's outcome is not read here. Any availability change it causes arrives
            // through the subscription set up in InitLoginViews.
            _ = Task.Run(() => _networkDetector.CheckAvailabilityAsync());
        }

        public void Refresh()
        {
            // Each refresh creates a fresh delegate with a new, uncompleted AuthCodeReceived. It
            // must exist before InitLoginViews wires it into the web view.
            _loginWebPolicyDelegate = new LoginWebPolicyDelegate(_urlForAuthCode);

            InitLoginViews();

            // Loads right away, without waiting for the availability check that InitLoginViews
            // starts.
            WebView_LoadRequest();
        }

        public async Task<AuthPortalResult> LoginCompletion()
        {
            // Waits on the delegate that is current at call time and completes when that delegate
            // captures an authorization code.
            var result = await _loginWebPolicyDelegate.AuthCodeReceived.Task;

            return result;
        }
    }
}
