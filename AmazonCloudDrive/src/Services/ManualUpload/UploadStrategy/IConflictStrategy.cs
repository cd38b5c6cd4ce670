/*
 * Chooses the conflict resolution for one upload record, optionally against a given destination
 * node id, or for a whole schedule.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Database.ManualUpload;

namespace Amazon.CloudDrive.Services.ManualUpload.UploadStrategy
{
    public interface IConflictStrategy
    {
        Task<ConflictResolution> GetConflictResolution(UploadRecord record, string destinationNodeId = null);
        Task<ConflictResolution> GetScheduleConflictResolution(string scheduleId);
    }
}
