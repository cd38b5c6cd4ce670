/*
 * Picks the weblab service host from the user's localization and returns it as an HTTPS base
 * address.
 */
using System;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Weblab
{
    public class WeblabEndpointsBuilder : IWeblabEndpointsBuilder
    {
        private readonly ILocalization _localization;
        
        public WeblabEndpointsBuilder([NotNull] ILocalization localization)
        {
            _localization = localization ?? throw new ArgumentNullException(nameof(localization));
        }

        public string GetWeblabEndpoint()
        {
            // The EU flag wins over the region: EU users get the EU host whatever their region,
            // otherwise "JP" maps to the JP host and every other region maps to the US host.
            var isEuropeanUnion = _localization.IsEuropeanUnion;
            string endpoint;
            switch (_localization.CloudDriveRegion)
            {
                case "JP":
                    endpoint = isEuropeanUnion ? "weblab-eu.example" : "weblab-jp.example";
                    break;
                default:
                    endpoint = isEuropeanUnion ? "weblab-eu.example" : "weblab-us.example";
                    break;
            }

            return new UriBuilder { Scheme = Uri.UriSchemeHttps, Host = endpoint }.ToString();
        }
    }
}
