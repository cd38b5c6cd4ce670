namespace Amazon.CloudDrive.Infrastructure
{
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;
    using Helpers;

    /// <summary>
    /// The customer's retail site (sign-in, account and help pages) and marketplace, from the
    /// customer's region.
    /// </summary>
    public class DomainProvider : IDomainProvider
    {
        public const string DefaultDomain = "amazon.example";

        private static readonly IReadOnlyDictionary<string, string> MarketplaceIds = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            ["US"] = "ATVPDKIKX0DER",
            ["CA"] = "A2EUQ1WTGCTBG2",
            ["BR"] = "A2Q3Y263D00KWC",
            ["GB"] = "A1F83G8C2ARO7P",
            ["UK"] = "A1F83G8C2ARO7P",
            ["DE"] = "A1PA6795UKMFR9",
            ["ES"] = "A1RKKUPIHCS9HS",
            ["FR"] = "A13V1IB3VIYZZH",
            ["IT"] = "APJ6JRA9NG5V4",
            ["JP"] = "A1VC38T7YXB528",
            ["AU"] = "A39IBJ37TRP1C6"
        };

        private readonly ILocalization _localization;

        public DomainProvider(ILocalization localization)
        {
            _localization = localization ?? throw new ArgumentNullException(nameof(localization));
        }

        /// <summary>
        /// amazon.example for US customers, amazon.CC.example for the others (CC the country code).
        /// </summary>
        public string GetDomain()
        {
            var region = _localization.CustomerRegion;
            return string.IsNullOrEmpty(region) || region.Equals(Localization.DefaultRegion, StringComparison.OrdinalIgnoreCase)
                ? DefaultDomain
                : $"amazon.{region.ToLowerInvariant()}.example";
        }

        public string GetMarketplaceId()
        {
            return MarketplaceIds.TryGetValue(_localization.CustomerRegion ?? Localization.DefaultRegion, out var id) ? id : MarketplaceIds[Localization.DefaultRegion];
        }

        /// <summary>
        /// The cloud service URL of a data environment for PATH: the account data on
        /// drive.example/drive/v1/account, a non-production service environment as the host's first label.
        /// </summary>
        public Task<string> GetHostName(string path, Amazon.Auth.Map.DataEnvironment dataEnvironment, string serviceEnvironment)
        {
            var host = string.IsNullOrEmpty(serviceEnvironment) ? "drive.example" : serviceEnvironment.ToLowerInvariant() + ".drive.example";
            var url = $"https://{host}/drive/v1/{dataEnvironment.ToString().ToLowerInvariant()}";
            return Task.FromResult(string.IsNullOrEmpty(path) ? url : url + "/" + path.TrimStart('/'));
        }

        /// <summary>
        /// A link to a page of the customer's site; a link with its own scheme is kept as it is.
        /// </summary>
        public string BuildLink(CloudDriveLink link)
        {
            if (link == null) throw new ArgumentNullException(nameof(link));

            var url = link.UrlPath.Contains(":") ? link.UrlPath : "https://www." + GetDomain() + link.UrlPath;
            return string.IsNullOrEmpty(link.UrlQuery) ? url : url + (url.Contains("?") ? "&" : "?") + link.UrlQuery;
        }
    }
}
