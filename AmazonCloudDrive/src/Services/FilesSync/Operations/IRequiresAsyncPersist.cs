/*
 * Marks a type that saves itself asynchronously and reports success as a bool.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.FilesSync.Operations
{
    public interface IRequiresAsyncPersist
    {
        Task<bool> PersistAsync();
    }
}
