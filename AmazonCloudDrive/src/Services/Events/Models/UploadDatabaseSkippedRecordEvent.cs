/*
 * Upload database change event with no fields of its own; its constructor body throws on a null
 * source after the base constructor runs.
 */
using System;
using Amazon.CloudDrive.Database;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class UploadDatabaseSkippedRecordEvent : UploadDatabaseChangeEvent
    {
        public UploadDatabaseSkippedRecordEvent(ITransferDatabase source)
            : base(source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
        }
    }
}
