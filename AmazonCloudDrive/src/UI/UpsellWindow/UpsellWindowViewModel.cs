using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using System.Windows.Input;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.Authentication;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.UpsellWindow
{
    /// <summary>
    /// View model for the in-app upsell window that displays a link to the appropriate storage management page
    /// </summary>
    [ExcludeFromCodeCoverage]
    public sealed class UpsellWindowViewModel : ReactiveLiteObject
    {
        /// <summary>
        /// The tag attached to this window's business metrics.
        /// </summary>
        public const string EventTag = "UpsellWindow";
        private readonly IDomainProvider _domainProvider;
        private readonly IBrowserLauncher _browserLauncher;
        private readonly ILocalization _localization;
        private readonly IWebCookieManager _cookieManager;
        private readonly IBusinessMetricService _businessMetricService;

        /// <summary>
        /// Bound handler for the buy more storage link
        /// </summary>
        public ICommand BuyMoreStorageCommand { get; }

        /// <summary>
        /// Constructs a new UpsellWindowViewModel. This view model will not display correctly
        /// unless <see cref="BuyMoreStorageCommand"/> is bound to an appropriate LinkLabel
        /// </summary>
        /// <param name="domainProvider">The provider used to build appropriate links</param>
        /// <param name="browserLauncher">The browserLauncher used to launch a browser window</param>
        /// <param name="cookieManager">The cookie manager to use for cookie management</param>
        /// <param name="localization">The localization component.</param>
        /// <param name="businessMetricService">The component to use for business metrics</param>
        public UpsellWindowViewModel(IDomainProvider domainProvider, 
                                     IBrowserLauncher browserLauncher,
                                     IWebCookieManager cookieManager,
                                     ILocalization localization,
                                     IBusinessMetricService businessMetricService)
        {
            // Arg tests
            if (domainProvider == null)
                throw new System.ArgumentNullException("domainProvider", "[NullGuard] domainProvider is null.");
            if (browserLauncher == null)
                throw new System.ArgumentNullException("browserLauncher", "[NullGuard] browserLauncher is null.");
            if (cookieManager == null)
                throw new System.ArgumentNullException("cookieManager", "[NullGuard] cookieManager is null.");
            if (localization == null)
                throw new System.ArgumentNullException("localization", "[NullGuard] localization is null.");
            if (businessMetricService == null)
                throw new System.ArgumentNullException("businessMetricService", "[NullGuard] businessMetricService is null.");

            _domainProvider = domainProvider;
            _browserLauncher = browserLauncher;
            _localization = localization;
            _cookieManager = cookieManager;
            _businessMetricService = businessMetricService;

            // The metric is recorded before the link is built, so a click is counted even when
            // building the link throws.
            BuyMoreStorageCommand = new DelegateCommand(_ =>
            {
                // The event count is always 1 per click, tagged with EventTag.
                _businessMetricService.AddBusinessMetric(BusinessMetrics.BuyMoreStorageButtonClicked, 1, EventTag);
                var link = GetLink();
                LaunchUrl(link);
            });
        }

        /// <summary>
        /// Builds a link to the storage extensions link for the current domain
        /// </summary>
        /// <returns>A storage link for the current domain</returns>
        public string GetLink()
        {
            var link = _domainProvider.BuildLink(CloudDriveLink.ManageStorage);

            // A null link from the domain provider throws here, so LaunchUrl is never reached with
            // a null address from this command.
            return link ?? throw new System.InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.UI.UpsellWindow.UpsellWindowViewModel::GetLink()' is null.");
        }

        /// <summary>
        /// Launches a given URL in the default system browser window.
        /// </summary>
        /// <param name="url">The link to launch in the browser window</param>
        public void LaunchUrl(string url)
        {
            if (url == null)
                throw new System.ArgumentNullException("url", "[NullGuard] url is null.");

            _browserLauncher.LaunchUrl(url);
        }

        /// <summary>
        /// Overwrites cookies used by the website.
        /// </summary>
        /// <param name="url">The url of the current page</param>
        /// <param name="cookieManager">The underlying cookie manager of a web browser</param>
        /// <returns>True if cookies set successfully</returns>
        public async Task<bool> SetWebsiteCookies(string url, object cookieManager = null)
        {
            if (url == null)
                throw new System.ArgumentNullException("url", "[NullGuard] url is null.");

            // Cookies are cleared before the auth cookies are written, so the page sees only the
            // new sign-in state.
            var success = await _cookieManager.DeleteAllCookies(cookieManager).ConfigureAwait(false);

            // Auth cookies are set only if the delete succeeded; a failed delete returns false
            // without writing anything.
            if (success)
                success = await _cookieManager.SetWebsiteAuthCookies(url, cookieManager).ConfigureAwait(false);

            return success;
        }

        /// <summary>
        /// Navigation evaluation to determine which app should serve the current destination
        /// </summary>
        /// <param name="uri">Current url to evaluate</param>
        public NavigationResult EvaluateNavigation(string uri)
        {
            if (uri == null)
                throw new System.ArgumentNullException("uri", "[NullGuard] uri is null.");

            // Any address matching no rule below keeps this value, so the in-app view is cancelled
            // and the page opens externally.
            var result = NavigationResult.Cancel | NavigationResult.LaunchExternal;
            switch (uri)
            {
                // An exact match, checked before the substring rules, so a blank page is cancelled
                // without opening anything externally.
                case "about:blank":
                    result = NavigationResult.Cancel;
                    break;
                default:
                    // Substring rules are checked in order and the first hit wins, so an address
                    // containing both the quit and upgrade paths closes the browser.
                    if (uri.Contains("/photos/webview/quit"))
                        result = NavigationResult.Cancel | NavigationResult.CloseBrowser;
                    else if (uri.Contains("/photos/webview/upgrade"))
                        result = NavigationResult.InApp;
                    else if (uri.Contains("/dppui/") || uri.Contains("/photos/storage/order"))
                        result = _localization.IsEuropeanUnion
                            ? NavigationResult.LaunchInAppAsPopup
                            : default(NavigationResult);
                    break;
            }

            return result;
        }
    }
}
