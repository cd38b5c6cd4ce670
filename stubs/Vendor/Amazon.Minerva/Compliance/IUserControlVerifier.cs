// Stand-in for the maker's metrics client Amazon.Minerva (not to be had): tells whether the customer allows usage collection (else nothing is recorded).
namespace Amazon.Minerva.Compliance
{
    public interface IUserControlVerifier
    {
        bool IsUsageCollectionEnabled();
    }
}
