// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): the kinds of customer data a service host is asked for.
namespace Amazon.Auth.Map
{
    public enum DataEnvironment
    {
        Account
    }
}
