/*
 * Tracks a folder cold boot with a TaskCompletionSource. Before any start it reports not booting,
 * and ColdBootingFinished is an already completed true task.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive
{
    public class FolderColdBootInfo : IFolderColdBootInfo
    {
        private TaskCompletionSource<bool> _foldersColdBootTask;

        public bool IsColdBooting => _foldersColdBootTask != null && !_foldersColdBootTask.Task.IsCompleted;

        public void SetColdBootingStarted()
        {
            _foldersColdBootTask = new TaskCompletionSource<bool>();
        }

        public void SetColdBootingFinished()
        {
            // TrySetResult makes repeated finish calls harmless, and a finish before any start
            // does nothing.
            _foldersColdBootTask?.TrySetResult(true);
        }

        public Task<bool> ColdBootingFinished => _foldersColdBootTask?.Task ?? Task.FromResult(true);
    }
}
