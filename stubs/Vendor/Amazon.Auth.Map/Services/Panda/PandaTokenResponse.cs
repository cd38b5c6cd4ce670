// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): a response carrying tokens (the local server answers {"access_token","refresh_token","expires_in"}).
namespace Amazon.Auth.Map.Services.Panda
{
    public class PandaTokenResponse : PandaHttpResponse
    {
        public string access_token { get; set; }

        public string refresh_token { get; set; }

        public long expires_in { get; set; }
    }
}
