/*
 * Contract for retrying the errored uploads of one schedule, and the deduplicated items handled by
 * RetryIOSDeduped.
 */
namespace Amazon.CloudDrive.Services.ManualUpload
{
    public interface IManualUploadService
    {
        void RetryErrored(string scheduleId);
        void RetryIOSDeduped();
    }
}
