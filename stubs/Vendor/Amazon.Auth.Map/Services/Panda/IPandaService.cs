// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): the device-registration and token service.
using System.Threading.Tasks;

namespace Amazon.Auth.Map.Services.Panda
{
    public interface IPandaService
    {
        Task<PandaRegisterDeviceResponse> RegisterDeviceAsync(string email, string password);

        Task<PandaRegisterDeviceResponse> RegisterDeviceAsync(AmazonAccessToken accessToken);

        Task<PandaRegisterDeviceResponse> RegisterDeviceAsync(CodePair codepair);

        Task<PandaDeregisterDeviceResponse> DeregisterDeviceAsync(AmazonAccessToken accessToken);

        Task<PandaRefreshAccessTokenResponse> RefreshAccessTokenAsync(AmazonRefreshToken refreshToken);

        Task<PandaWebsiteCookiesResponse> GetAuthCookiesAsync(AmazonRefreshToken refreshToken);

        Task<PandaGetUserProfileResponse> GetUserProfileAsync(AmazonAccessToken accessToken);

        Task<PandaRefreshAccessTokenResponse> GetScopedAccessTokenAsync(AmazonRefreshToken refreshToken, string clientId, string[] scopes = null);

        Task<PandaCreateCodePairResponse> CreateCodePairAsync(string codeLength, string codeDuration);

        Task<PandaRegisterDeviceResponse> RegisterWithAuthorizationToken(string clientId, string codeVerifier, string authorizationCode);
    }
}
