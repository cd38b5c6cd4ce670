/*
 * Runs an update asynchronously from update settings and an argument string, and completes with a
 * bool.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Infrastructure;

namespace Amazon.CloudDrive
{
    public interface IAppUpdater
    {
        Task<bool> Update(IUpdateSettings settings, string arguments);
    }
}
