// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): signs the account in and hands out access tokens.
using System;
using System.Threading.Tasks;

namespace Amazon.Auth.Map
{
    public interface IAuthService
    {
        IObservable<ShowAuthPortalEventArgs> ShowingAuthPortal { get; }

        Task<AmazonAccessToken> GetAccessTokenAsync();

        Task<AmazonAccessToken> RenewAccessTokenAsync();

        Task SignOutAsync();
    }
}
