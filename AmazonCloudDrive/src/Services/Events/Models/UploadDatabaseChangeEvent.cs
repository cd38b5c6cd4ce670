/*
 * Upload-specific subclass of TransferDatabaseRequerySuggestedEvent with no extra data; it rejects
 * a null source once the base constructor has run.
 */
using System;
using Amazon.CloudDrive.Database;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class UploadDatabaseChangeEvent : TransferDatabaseRequerySuggestedEvent
    {
        public UploadDatabaseChangeEvent(ITransferDatabase source)
            : base(source)
        {
            if (source == null) throw new ArgumentNullException(nameof(source));
        }
    }
}
