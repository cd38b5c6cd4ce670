/*
 * Builds the Amazon sign-in page URL for the photos desktop client on top of the auth library's
 * URL class. The cloud-drive and Amazon region codes are lower-cased, with "gb" mapped to "uk".
 * They are then appended to the association handle and page id parameters.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.Auth.Map;
using ILogger = Amazon.Auth.Map.ILogger;

namespace Amazon.CloudDrive.Config
{
    [ExcludeFromCodeCoverage]
    internal class AmazonCloudDriveAuthPortalUrl : AuthPortalUrl
    {
        public AmazonCloudDriveAuthPortalUrl(
            ILocalization localization,
            IDomainProvider domainProvider,
            IClientIdProvider clientIdProvider,
            ILogger logger)
            : base(localization, domainProvider, clientIdProvider, logger)
        {
            var cloudDriveRegion = localization.CloudDriveRegion.ToLower();
            var amazonRegion = localization.AmazonRegion.ToLower();

            // Lower-casing comes first, so "GB" also becomes "uk".
            if (cloudDriveRegion == "gb") {
                cloudDriveRegion = "uk";
            }

            if (amazonRegion == "gb") {
                amazonRegion = "uk";
            }

            Params.Add("openid.assoc_handle", "amzn_photos_desktop_" + cloudDriveRegion);
            Params.Add("pageId", "amzn_photos_desktop_" + amazonRegion);

            BaseUrl = "https://www." + domainProvider.GetDomain() + "/ap/signin?";
        }
    }
}
