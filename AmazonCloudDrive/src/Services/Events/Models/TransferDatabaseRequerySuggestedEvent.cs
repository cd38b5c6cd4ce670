/*
 * Base event carrying the transfer database it concerns; the source must be non-null and is fixed
 * once the event is constructed.
 */
using System;

using Amazon.CloudDrive.Database;

using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.Events.Models
{
    public class TransferDatabaseRequerySuggestedEvent : ICloudDriveEvent
    {
        public TransferDatabaseRequerySuggestedEvent([NotNull] ITransferDatabase source)
        {
            Source = source ?? throw new ArgumentNullException(nameof(source));
        }

        [NotNull]
        public ITransferDatabase Source { get; }
    }
}
