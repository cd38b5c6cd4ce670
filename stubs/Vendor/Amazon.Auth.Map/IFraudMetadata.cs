// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): the fraud-detection cookie set before the sign-in page loads.
using Amazon.Auth.Map.Services.Panda;

namespace Amazon.Auth.Map
{
    public interface IFraudMetadata
    {
        WebsiteCookie GetCookie();
    }
}
