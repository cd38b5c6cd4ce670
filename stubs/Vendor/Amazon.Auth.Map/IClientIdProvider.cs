// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): the device's client id.
namespace Amazon.Auth.Map
{
    public interface IClientIdProvider
    {
        string ClientId { get; }
    }
}
