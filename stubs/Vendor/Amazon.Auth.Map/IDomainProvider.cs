// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): the customer's store domain and marketplace.
namespace Amazon.Auth.Map
{
    public interface IDomainProvider
    {
        string GetDomain();

        string GetMarketplaceId();

        /// <summary>The service URL for PATH in a data environment of the given service stage.</summary>
        System.Threading.Tasks.Task<string> GetHostName(string path, DataEnvironment dataEnvironment, string serviceEnvironment);
    }
}
