// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): the sign-in page address; the app sets its own page and handle.
using System.Collections.Generic;

namespace Amazon.Auth.Map
{
    public class AuthPortalUrl : IAuthPortalUrl
    {
        public AuthPortalUrl(ILocalization localization, IDomainProvider domainProvider, IClientIdProvider clientIdProvider, ILogger logger)
        {
            ClientId = clientIdProvider.ClientId;
            BaseUrl = "https://www." + domainProvider.GetDomain() + "/ap/signin?";
            Params = new Dictionary<string, string>
            {
                ["openid.mode"] = "checkid_setup",
                ["openid.ns"] = "http://specs.openid.net/auth/2.0",
                ["openid.return_to"] = "https://www." + domainProvider.GetDomain() + "/ap/maplanding",
                ["openid.oa2.response_type"] = "code",
                ["openid.oa2.client_id"] = "device:" + ClientId,
            };
        }

        public string BaseUrl { get; protected set; }

        public Dictionary<string, string> Params { get; }

        public string ClientId { get; }
    }
}
