using Amazon.CloudDrive.Services.Events.Models;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// Bus of backup schedule events (<see cref="IBackupEvent"/>).
    /// </summary>
    public interface IBackupEventService : IEventServiceBase<IBackupEvent>
    {
    }
}
