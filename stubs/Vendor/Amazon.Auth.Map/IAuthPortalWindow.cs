// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): the window that shows the sign-in page.
using System.Threading.Tasks;

namespace Amazon.Auth.Map
{
    public interface IAuthPortalWindow
    {
        Task<AuthPortalResult> ShowAuthPortal();
    }
}
