// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): the device-metadata cookie set before the sign-in page loads.
using Amazon.Auth.Map.Services.Panda;

namespace Amazon.Auth.Map
{
    public interface IMAPMetadata
    {
        WebsiteCookie GetCookie();
    }
}
