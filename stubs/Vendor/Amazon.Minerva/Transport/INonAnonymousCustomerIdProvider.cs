// Stand-in for the maker's metrics client Amazon.Minerva (not to be had): the customer id an upload names.
namespace Amazon.Minerva.Transport
{
    public interface INonAnonymousCustomerIdProvider
    {
        string GetNonAnonymousCustomerId();
    }
}
