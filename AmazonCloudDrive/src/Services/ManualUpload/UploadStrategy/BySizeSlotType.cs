/*
 * Two slot kinds, Low and High, for size-based upload slots.
 */
namespace Amazon.CloudDrive.Services.ManualUpload.UploadStrategy
{
    public enum BySizeSlotType
    {
        Low,
        High
    }
}
