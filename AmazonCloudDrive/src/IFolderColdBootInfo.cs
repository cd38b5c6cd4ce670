/*
 * Tracks cold-boot state through start and finish calls. ColdBootingFinished is a Task<bool> that
 * callers can await instead of polling IsColdBooting.
 */
using System.Threading.Tasks;

namespace Amazon.CloudDrive
{
    public interface IFolderColdBootInfo
    {
        bool IsColdBooting { get; }

        void SetColdBootingStarted();
        
        void SetColdBootingFinished();

        Task<bool> ColdBootingFinished { get; }
    }
}
