using System.Threading.Tasks;

namespace Amazon.CloudDrive.Workers
{
    /// <summary>
    /// A worker that reloads the customer settings it runs with.
    /// </summary>
    public interface IRefreshableWorker : IWorker
    {
        Task<bool> RefreshCustomerSettings();
    }
}
