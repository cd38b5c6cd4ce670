// Stand-in for the maker's metrics client Amazon.Minerva (not to be had): the access token an upload is sent with.
namespace Amazon.Minerva.Transport
{
    public interface IOAuthProvider
    {
        string GetAccessToken();
    }
}
