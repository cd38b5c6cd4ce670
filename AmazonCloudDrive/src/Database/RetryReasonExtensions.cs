
/*
 * Groups the retry reasons tied to connectivity: network error, previous pause, missing resume
 * state and request timeout. Any other reason gives false.
 */
namespace Amazon.CloudDrive.Database
{
    public static class RetryReasonExtensions
    {
        public static bool IsNetworkRelated(this RetryReason retryReason)
        {
            return retryReason is RetryReason.NetworkError 
                or RetryReason.PreviouslyPaused 
                or RetryReason.NoResumeState 
                or RetryReason.RequestTimeOut;
        }
    }
}
