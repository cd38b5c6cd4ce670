// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): the answer to the DeregisterDevice call.
namespace Amazon.Auth.Map.Services.Panda
{
    public class PandaDeregisterDeviceResponse : PandaHttpResponse
    {
    }
}
