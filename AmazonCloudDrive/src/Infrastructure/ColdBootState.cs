/*
 * Tracks cold boot progress; Unknown is the first member, so default(ColdBootState) is Unknown.
 */
namespace Amazon.CloudDrive.Infrastructure
{
    public enum ColdBootState
    {
        Unknown,
        InProgress,
        Complete
    }
}
