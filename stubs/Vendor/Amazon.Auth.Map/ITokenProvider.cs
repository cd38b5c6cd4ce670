// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): where the signed-in account's tokens are kept.
namespace Amazon.Auth.Map
{
    public interface ITokenProvider
    {
        AmazonAccessToken GetAccessToken();

        AmazonRefreshToken GetRefreshToken();

        void StoreTokens(AmazonAccessToken accessToken, AmazonRefreshToken refreshToken);

        void RemoveStoredTokens();
    }
}
