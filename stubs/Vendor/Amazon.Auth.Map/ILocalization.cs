// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): the customer's region the sign-in library reads.
namespace Amazon.Auth.Map
{
    public interface ILocalization
    {
    }
}
