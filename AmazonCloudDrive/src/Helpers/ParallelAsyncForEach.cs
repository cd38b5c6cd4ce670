using System.Threading;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// The little arrows that make ParallelAsyncForEach go faster invoke this method to process one item at a time.
    /// </summary>
    /// <typeparam name="TSource">Must always be the same as the type of the enumerator passed in to ParallelAsyncForEach.</typeparam>
    /// <param name="value">This will always have a value, it will never be null.</param>
    /// <param name="token">CancellationToken.</param>
    public delegate Task ParallelAsyncForEachBody<in TSource>(TSource value, CancellationToken token);
}
