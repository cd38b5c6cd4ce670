/*
 * Holds the batch id and the report and start times that a transfer queue keeps between runs, plus
 * whether a batch is in progress.
 */
using System;

namespace Amazon.CloudDrive.Database;

public interface ITransferDatabase
{
    string BatchId { get; set; }

    DateTimeOffset? LastRemainingFilesReported { get; set; }

    DateTimeOffset? LastBatchStartDate { get; set; }

    bool LastBatchCanceled { get; set; }

    bool BatchInProgress { get; }
}
