/*
 * Forwards WebKit's finished-navigation callback to a C# event. It throws ArgumentNullException if
 * the web view or navigation is null and does nothing further when no handler is attached.
 */
using System;
using WebKit;

namespace Amazon.CloudDrive.UI.Webviews
{
    public class NavigationDelegate : WKNavigationDelegate
    {
        public delegate void FinishNavigationHandler(WKWebView webView, WKNavigation args);
        public event FinishNavigationHandler FinishNavigation;

        public override void DidFinishNavigation(WKWebView webView, WKNavigation navigation)
        {
            if (webView == null)
            {
                throw new ArgumentNullException(nameof(webView));
            }

            if (navigation == null)
            {
                throw new ArgumentNullException(nameof(navigation));
            }

            FinishNavigation?.Invoke(webView, navigation);
        }
    }
}
