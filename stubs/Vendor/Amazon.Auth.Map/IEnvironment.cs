// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): the running environment the sign-in library reads.
namespace Amazon.Auth.Map
{
    public interface IEnvironment
    {
    }
}
