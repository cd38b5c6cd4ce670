using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Photos;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Upsell
{
    /// <summary>
    /// Reports the availability of the UpsellWindows feature
    /// </summary>
    public class UpsellAvailabilityService : IUpsellAvailabilityService
    {
        private readonly ICustomerSettings _customerSettings;
        private readonly IAppSettings _appSettings;
        private readonly ILocalization _localization;
        private readonly IDomainProvider _domainProvider;

        public UpsellAvailabilityService([NotNull] ICustomerSettings customerSettings,
            [NotNull] IAppSettings appSettings, [NotNull] ILocalization localization,
            [NotNull] IDomainProvider domainProvider)
        {
            _customerSettings = customerSettings;
            _appSettings = appSettings;
            _localization = localization;
            _domainProvider = domainProvider;
        }

        /// <summary>
        /// Validates if the the UpsellWindows feature is planned to become available/exposed within the client UI.
        /// </summary>
        /// <returns>true if it is planned to make the UpsellWindows window available within the client UI; false otherwise.</returns>
        public bool ShouldDisplayUpsellWindow()
        {
            // The Japan check runs before the general switch, so a Japan site with
            // UpsellEnabledInJapan off gets false even when UpsellWindowEnabled is on.
            var isJapanSite = _domainProvider.GetMarketplaceId() == "A1VC38T7YXB528";
            if (isJapanSite && !_appSettings.UpsellEnabledInJapan)
            {
                return false;
            }

            if (!_appSettings.UpsellWindowEnabled)
            {
                return false;
            }

            // EU regions need their own opt-in on top of the general switch; every check here must
            // pass, and any single false hides the window.
            if (_localization.IsEuropeanUnion && !_appSettings.UpsellEnabledInEuropeanUnion)
            {
                return false;
            }

            // A missing Upsell feature entry counts as Disabled, so accounts without the flag
            // never see the window; only an explicit Enabled state gets past this point.
            _customerSettings.AccountFeatures.TryGetValue(AccountFeatureName.Upsell, out var upsellAccountState, AccountFeatureState.Disabled);

            if (upsellAccountState != AccountFeatureState.Enabled)
            {
                return false;
            }

            return true;
        }
    }
}
