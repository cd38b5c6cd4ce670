using System;

namespace Amazon.CloudDrive.Database.ManualUpload
{
    public static class AutoSaveRecordExtension
    {
        /// <summary>
        /// Sets the properties of the <see cref="AutoSaveRecord"/> based on the given
        /// <see cref="UploadRecord"/>.
        /// </summary>
        /// <param name="autoSaveRecord">The record to set.</param>
        /// <param name="uploadRecord">The record to use as a guide.</param>
        public static void SyncWith(this AutoSaveRecord autoSaveRecord, UploadRecord uploadRecord)
        {
            // Both guards run before any assignment, so a null argument leaves autoSaveRecord
            // untouched instead of partly synced.
            if (autoSaveRecord == null)
            {
                throw new ArgumentNullException(nameof(autoSaveRecord), $"[NullGuard] {nameof(autoSaveRecord)} is null.");
            }

            if (uploadRecord == null)
            {
                throw new ArgumentNullException(nameof(uploadRecord), $"[NullGuard] {nameof(uploadRecord)} is null.");
            }

            // Fields are copied one by one; any field of uploadRecord not listed here keeps its
            // old value on autoSaveRecord.
            autoSaveRecord.Size = uploadRecord.Size;
            autoSaveRecord.ScheduleId = uploadRecord.ScheduleId;
            autoSaveRecord.NodeId = uploadRecord.NodeId;
            autoSaveRecord.Status = uploadRecord.Status;
            autoSaveRecord.ErrorCode = uploadRecord.ErrorCode;
            autoSaveRecord.TargetType = uploadRecord.TargetType;
            autoSaveRecord.RetryReason = uploadRecord.RetryReason;
            // StatusChanged takes the local clock at sync time rather than any time from
            // uploadRecord, so each call restamps it even when Status did not change.
            autoSaveRecord.StatusChanged = DateTimeOffset.Now;
            autoSaveRecord.ModifiedDate = uploadRecord.ModifiedDate;
        }
    }
}
