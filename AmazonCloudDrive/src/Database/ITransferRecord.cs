/*
 * Adds a retry count, a creation time and an optional next-retry time to IRecord.
 */
using System;

using static System.DateTimeOffset;

namespace Amazon.CloudDrive.Database;

public interface ITransferRecord: IRecord
{
    int Retries { get; }

    DateTimeOffset CreatedDate { get; }

    DateTimeOffset? NextRetry { get; }
}
