/*
 * Steers navigation in the sign-in web view and turns the authorization redirect into a result.
 * Each main-frame navigation is sorted by URL substring. A page under /ap/ that carries the
 * authorization code parameter completes AuthCodeReceived with the client id and code verifier
 * from the shared UrlForAuthCode, and that page is not rendered. Other /ap/ pages load, /gp/ pages
 * open in the system browser, and everything else loads. Every new-window request goes to the
 * system browser.
 */
using System;
using System.Threading.Tasks;

using AppKit;
using Foundation;
using WebKit;

using Amazon.Auth.Map;
using Amazon.CloudDrive.Diagnostics;

namespace Amazon.CloudDrive.Login
{
    public class LoginWebPolicyDelegate(UrlForAuthCode urlForAuthCode) : WebPolicyDelegate
    {
        /// <summary>
        /// A non-empty value for this query key is what completes AuthCodeReceived.
        /// </summary>
        const string AuthCodeParamKey = "openid.oa2.authorization_code";
        private readonly UrlForAuthCode _urlForAuthCode = urlForAuthCode;

        /// <summary>
        /// The window controller awaits this task. TrySetResult is used below, so a repeated
        /// redirect with a code keeps the first result instead of throwing. A delegate therefore
        /// yields at most one result.
        /// </summary>
        public TaskCompletionSource<AuthPortalResult> AuthCodeReceived { get; private set; } = new TaskCompletionSource<AuthPortalResult>();

        public override void DecidePolicyForNavigation(
            WebView webView,
            NSDictionary actionInformation,
            NSUrlRequest request,
            WebFrame frame,
            NSObject decisionToken)
        {
            ArgumentNullException.ThrowIfNull(webView, nameof(webView));
            ArgumentNullException.ThrowIfNull(actionInformation, nameof(actionInformation));
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ArgumentNullException.ThrowIfNull(frame, nameof(frame));
            ArgumentNullException.ThrowIfNull(decisionToken, nameof(decisionToken));

            var url = request.Url.ToString();

            // The /ap/ test comes first, so a URL containing both /ap/ and /gp/ is handled here
            // and is not opened externally.
            if (url.Contains("/ap/"))
            {
                var authCode = request.Url.GetParameterValue(AuthCodeParamKey);

                if (!string.IsNullOrEmpty(authCode))
                {
                    var clientId = _urlForAuthCode.ClientId;
                    var codeVerifier = _urlForAuthCode.CodeVerifier;
                    var result = new AuthPortalResult(clientId, authCode, codeVerifier);
                    AuthCodeReceived.TrySetResult(result);


                    // Ignoring the navigation keeps the redirect page from loading once the code
                    // has been captured.
                    WebView.DecideIgnore(decisionToken);
                }
                else
                {
                    //Does not contain auth code, so user is doing some interactive flow such as password reset.
                    if (url.Contains("register"))
                    {
                        App.AddBusinessMetric(BusinessMetrics.Register, pageName: "sign-in");
                    }
                    if (url.Contains("forgotpassword"))
                    {
                        App.AddBusinessMetric(BusinessMetrics.ForgotPassword, pageName: "sign-in");
                    }
                    // Interactive pages under /ap/ keep loading inside the web view after any
                    // metric is recorded.
                    WebView.DecideUse(decisionToken);
                }
            }
            else if (url.Contains("/gp/")) //Consumer website links such as tech support or FAQ. Open in system browser.
            {
                NSWorkspace.SharedWorkspace.OpenUrl(request.Url);
                WebView.DecideIgnore(decisionToken); // don't render this request in the webView
            }
            else // If SSO domain, continue as normal
            {
                WebView.DecideUse(decisionToken);
            }
        }

        public override void DecidePolicyForNewWindow(
            WebView webView,
            NSDictionary actionInformation,
            NSUrlRequest request,
            string newFrameName,
            NSObject decisionToken)
        {
            ArgumentNullException.ThrowIfNull(webView, nameof(webView));
            ArgumentNullException.ThrowIfNull(actionInformation, nameof(actionInformation));
            ArgumentNullException.ThrowIfNull(request, nameof(request));
            ArgumentNullException.ThrowIfNull(newFrameName, nameof(newFrameName));
            ArgumentNullException.ThrowIfNull(decisionToken, nameof(decisionToken));
            if (request.Url.ToString().Contains(LoginConstants.TermOfUseNodeId))
            {
                App.AddBusinessMetric(BusinessMetrics.TermOfUse, pageName: "sign-in");
            }
            // Every new-window request leaves the app for the default browser, whether or not it
            // matched the terms-of-use id.
            NSWorkspace.SharedWorkspace.OpenUrl(request.Url);
        }
    }
}
