namespace Amazon.CloudDrive.Services.Events.Models
{
    /// <summary>
    /// Marker of the transfer performance events (started, progress, completed).
    /// </summary>
    public interface IPerformanceEvent
    {
    }
}
