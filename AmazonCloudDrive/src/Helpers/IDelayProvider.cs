/*
 * Declares an awaitable delay in milliseconds that takes an optional cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Helpers
{
    public interface IDelayProvider
    {
        Task DelayAsync(int millisecondsDelay, CancellationToken cancellationToken = default(CancellationToken));
    }
}
