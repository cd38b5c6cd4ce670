/*
 * Mutable struct describing one finished part of a multipart upload: its file, node, upload id,
 * part size, rate and total part count.
 */
namespace Amazon.CloudDrive.Services.Events.Models
{
    public struct MultipartUploadPartCompletedEvent : ICloudDriveEvent
    {
        public string FilePath { get; set; }
        public string NodeId { get; set; }
        public string UploadId { get; set; }
        public long PartSize { get; set; }
        public long Bps { get; set; }
        public int TotalPartsCount { get; set; }
    }
}
