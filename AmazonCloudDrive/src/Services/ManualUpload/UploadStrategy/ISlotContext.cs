/*
 * Receives upload slots that are being released.
 */
namespace Amazon.CloudDrive.Services.ManualUpload.UploadStrategy
{
    public interface ISlotContext
    {
        void ReleaseSlot(Slot slot);
    }
}
