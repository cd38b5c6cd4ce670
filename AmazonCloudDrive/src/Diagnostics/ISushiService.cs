using System.Collections.Generic;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Diagnostics
{
    /// <summary>
    /// Simple interface to allow upload of metrics to Sushi.
    /// </summary>
    public interface ISushiService
    {
        /// <summary>
        /// Asynchronously sends metric batches to Sushi.
        /// </summary>
        /// <param name="metrics">Metrics to be uploaded.</param>
        /// <returns>Success of sending metrics to sushi, the number of events processed and the number sent.</returns>
        Task<(bool success, int eventsProcessed, int eventsSent)> SendMetricBatchesAsync(IEnumerable<BusinessMetricEvent> metrics);
    }
}
