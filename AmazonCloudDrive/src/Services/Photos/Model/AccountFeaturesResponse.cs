/*
 * Wraps the "features" array and exposes its entries as converted AccountFeature values.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Newtonsoft.Json;

namespace Amazon.CloudDrive.Services.Photos.Model
{
    [ExcludeFromCodeCoverage]
    public class AccountFeaturesResponse
    {
        private IEnumerable<AccountFeature> _accountFeatures;

        [JsonProperty("features")]
        public List<AccountFeatureResponse> ListAccountFeatures { get; set; }

        /// <summary>
        /// Caches the deferred Select rather than a list, so every enumeration converts the entries
        /// again. A null ListAccountFeatures makes Select throw.
        /// </summary>
        public IEnumerable<AccountFeature> AccountFeatures => _accountFeatures ?? (_accountFeatures = ListAccountFeatures.Select(x => new AccountFeature(x)));
    }
}
