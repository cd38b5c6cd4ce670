// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): the sign-in page address and its query parameters.
using System.Collections.Generic;

namespace Amazon.Auth.Map
{
    public interface IAuthPortalUrl
    {
        string BaseUrl { get; }

        Dictionary<string, string> Params { get; }

        string ClientId { get; }
    }
}
