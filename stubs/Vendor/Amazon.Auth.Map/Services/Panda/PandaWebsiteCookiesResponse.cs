// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): the web-site sign-in cookies for the account (response.tokens.cookies).
using System.Collections.Generic;

namespace Amazon.Auth.Map.Services.Panda
{
    public class PandaWebsiteCookiesResponse : PandaHttpResponse
    {
        public CookiesBody response { get; set; }

        public class CookiesBody
        {
            public CookieTokens tokens { get; set; }
        }

        public class CookieTokens
        {
            public List<WebsiteCookie> cookies { get; set; }
        }
    }
}
