/*
 * Declares a task that sends logs for processing and yields a boolean.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Diagnostics.Sinks
{
    public interface IAmazonLogs
    {
        Task<bool> SendLogsForProcessing();
    }
}
