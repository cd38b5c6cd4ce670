// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): what the sign-in page handed back.
namespace Amazon.Auth.Map
{
    public class AuthPortalResult
    {
        public AuthPortalResult(string clientId, string authorizationCode, string codeVerifier)
        {
            ClientId = clientId;
            AuthorizationCode = authorizationCode;
            CodeVerifier = codeVerifier;
        }

        public string ClientId { get; }

        public string AuthorizationCode { get; }

        public string CodeVerifier { get; }
    }
}
