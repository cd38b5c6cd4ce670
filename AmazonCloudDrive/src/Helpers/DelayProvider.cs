using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Waits with Task.Delay; the Sushi retries take it unless a test gives another.
    /// </summary>
    public class DelayProvider : IDelayProvider
    {
        public Task DelayAsync(int millisecondsDelay, CancellationToken cancellationToken = default(CancellationToken))
        {
            return Task.Delay(millisecondsDelay, cancellationToken);
        }
    }
}
