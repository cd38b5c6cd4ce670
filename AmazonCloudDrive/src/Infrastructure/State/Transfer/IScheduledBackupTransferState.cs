/*
 * Backup transfer state tied to one schedule through ScheduleId, adding a paused flag, a schedule
 * error, a scan state and the last enumeration time; Error and ScanState serialize as enum names
 * through StringEnumConverter.
 */
using System;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Services.Schedules;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer;

public interface IScheduledBackupTransferState : IBackupTransferState
{
    string ScheduleId { get; }

    bool Paused { get; }

    [JsonConverter(typeof(StringEnumConverter))]
    ScheduleError Error { get; }

    [JsonConverter(typeof(StringEnumConverter))]
    ScanRequestState ScanState { get; }

    DateTimeOffset LastEnumerationTime { get; }

    /// <summary>
    /// Both arguments are optional; the defaults are a null record and
    /// ScanRequestState.NotRequested.
    /// </summary>
    void RefreshState(IScheduleRecord record = null, ScanRequestState scanRequestState = ScanRequestState.NotRequested);

    void RefreshLastEnumerationTime();
}
