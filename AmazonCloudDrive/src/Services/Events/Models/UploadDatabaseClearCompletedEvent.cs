/*
 * Upload database change event with no payload beyond the source database, which its constructor
 * body requires to be non-null.
 */
using System;
using Amazon.CloudDrive.Database;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class UploadDatabaseClearCompletedEvent : UploadDatabaseChangeEvent
    {
        public UploadDatabaseClearCompletedEvent(ITransferDatabase source)
            : base(source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
        }
    }
}
