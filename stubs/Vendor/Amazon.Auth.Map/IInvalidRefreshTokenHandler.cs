// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): what the app does when the refresh token is refused.
using System.Threading.Tasks;

namespace Amazon.Auth.Map
{
    public interface IInvalidRefreshTokenHandler
    {
        Task<bool> Handle();
    }
}
