// Stand-in for the maker's metrics client Amazon.Minerva (not to be had): tells whether the signed-in profile is a child's (then nothing is recorded).
namespace Amazon.Minerva.Compliance
{
    public interface IChildProfileVerifier
    {
        bool IsChildProfile();
    }
}
