using System;
using System.Collections.Generic;
using Amazon.CloudDrive.Diagnostics.Xray;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer;

// A global transfer state is a state that manages an aggregated state. For example: it can represent 8 backups that are running and ready,
// a failed backup and an in-progress 2nd backup. It has a method to refresh the underlying backups to update an aggregated state.
public interface IGlobalBackupTransferState : IGlobalTransferState
{
    /// <summary>
    /// One-time backups share a single state, while scheduled backups each have their own.
    /// </summary>
    IBackupTransferState OneTimeBackupTransferState { get; }

    /// <summary>
    /// Keyed by string; the key is presumably the schedule id, as in ScheduleId.
    /// </summary>
    IDictionary<string, IScheduledBackupTransferState> ScheduledBackupTransferStates { get; }

    /// <summary>
    /// Serialized as a string name, so renaming a member changes the JSON.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    AggregatedBackupTransferState AggregatedBackupTransferState { get; }

    /// <summary>
    /// Excluded from JSON, since an observable stream cannot be serialized.
    /// </summary>
    [JsonIgnore]
    IObservable<BackupStateChange> OnBackupStateChanged { get; }

    bool ScheduledBackupsPaused { get; }

    /// <summary>
    /// The only settable member here, so it can be assigned from outside.
    /// </summary>
    long TotalUploadSecondsLeft { get; set; }
}
