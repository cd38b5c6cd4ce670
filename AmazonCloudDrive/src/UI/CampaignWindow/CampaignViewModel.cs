/*
 * Backs the campaign window: it holds the campaign state and URI as change-notifying properties
 * and reacts when State changes. A change to Closed asks the window service to close the window,
 * and a change to Complete passes an account-info update to InBackground. It also fetches the
 * user's website cookies from the panda service using the current refresh token, and hands URLs to
 * the browser launcher. The constructor sets up the State subscription, so these reactions start
 * as soon as the object exists.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using JetBrains.Annotations;
using ReactiveUI;

using Amazon.Auth.Map;
using Amazon.Auth.Map.Services;
using Amazon.Auth.Map.Services.Panda;
using Amazon.CloudDrive.Services;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace Amazon.CloudDrive.UI.CampaignWindow
{
    public class CampaignViewModel : ReactiveLiteObject
    {
        #region Fields

        private readonly ICampaignWindowService _windowService;
        private readonly ITokenProvider _tokenProvider;
        private readonly IPandaService _pandaService;
        private readonly IAccountService _accountService;
        private readonly IBrowserLauncher _browserLauncher;

        /// <summary>
        /// Backing field for State. Writes go through RaiseAndSetIfChanged, so assigning the value
        /// it already holds raises nothing and does not re-run OnCampaignStateChanged.
        /// </summary>
        private CampaignState _campaignState;

        private Uri _campaignUri;

        #endregion

        #region Properties

        public CampaignState State
        {
            get { return _campaignState; }
            set { this.RaiseAndSetIfChanged(ref _campaignState, value); }
        }

        [ExcludeFromCodeCoverage]
        public Uri CampaignUri
        {
            get { return _campaignUri; }
            set { this.RaiseAndSetIfChanged(ref _campaignUri, value); }
        }

        #endregion

        #region Constructor

        public CampaignViewModel([NotNull] IAccountService accountService,
            [NotNull] ICampaignWindowService windowService, [NotNull] ITokenProvider tokenProvider,
            [NotNull] IPandaService pandaService, [NotNull] IBrowserLauncher browserLauncher)
        {
            if (accountService == null)
                throw new ArgumentNullException(nameof(accountService));
            if (windowService == null)
                throw new ArgumentNullException(nameof(windowService));
            if (tokenProvider == null)
                throw new ArgumentNullException(nameof(tokenProvider));
            if (pandaService == null)
                throw new ArgumentNullException(nameof(pandaService));
            if (browserLauncher == null)
                throw new ArgumentNullException(nameof(browserLauncher));

            _accountService = accountService;
            _windowService = windowService;
            _tokenProvider = tokenProvider;
            _pandaService = pandaService;
            _browserLauncher = browserLauncher;

            // Runs after every field is assigned, because the subscription's handler uses
            // _windowService and _accountService.
            WireUpObservables();
        }

        #endregion

        #region Methods

        private void WireUpObservables()
        {
            // With skipInitial set, the value State holds when the subscription is made is not
            // delivered; only later assignments reach the handler.
            this.ObservableForProperty(x => x.State, skipInitial: true).
                Subscribe(_ => OnCampaignStateChanged());
        }

        [SuppressMessage("ReSharper", "RedundantNameQualifier", Justification="Need explicit namespace for OnComplete.")]
        private void OnCampaignStateChanged()
        {
            // Any state other than Closed or Complete, such as None, falls through both branches
            // and does nothing.
            if (State == CampaignState.Closed)
            {
                _windowService.Close();
            }

            else if (State == CampaignState.Complete)
            {
                // The returned task is passed to InBackground rather than awaited, so the State
                // setter returns without waiting for the account update.
                _accountService.UpdateAccountInfo().InBackground();
            }
        }

        public async Task<List<WebsiteCookie>> GetUserCookieAsync()
        {
            // ConfigureAwait(false) lets the rest of this method run off the caller's context, so
            // callers that touch UI must marshal back themselves.
            var cookieResponse = await _pandaService.GetAuthCookiesAsync(_tokenProvider.GetRefreshToken()).ConfigureAwait(false);

            if (cookieResponse.IsSuccessStatusCode)
            {
                return cookieResponse.response.tokens.cookies;
            }
            // A failed status becomes an exception whose message is the response's string form.
            // CampaignWindowService.InternalShow has a catch clause for this exception type.
            throw new UserCookieServiceCallFailedException(cookieResponse.ToString());
        }

        public void LaunchUrl([NotNull] string url)
        {
            if (url == null) 
                throw new ArgumentNullException(nameof(url));

            _browserLauncher.LaunchUrl(url);
        }
        #endregion
    }
}
