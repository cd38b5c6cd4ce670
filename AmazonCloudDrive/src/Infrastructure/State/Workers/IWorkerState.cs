/*
 * Observable, disposable state of one worker: the IWorker itself (kept out of JSON), a name that
 * may be null, and the current and previous aggregated states serialized as names.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Amazon.CloudDrive.Workers;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Amazon.CloudDrive.Infrastructure.State.Workers;

public interface IWorkerState : INotifyPropertyChanged, INotifyPropertyChanging, IDisposable
{
    [JsonIgnore]
    IWorker Worker { get; }

    [JetBrains.Annotations.CanBeNull]
    string WorkerName { get; }

    [JsonConverter(typeof(StringEnumConverter))]
    AggregatedWorkerState State { get; }

    [JsonConverter(typeof(StringEnumConverter))]
    AggregatedWorkerState PreviousState { get; }

    /// <summary>
    /// A HashSet holds each value once, so a repeated crash time is stored only a single time.
    /// </summary>
    HashSet<DateTimeOffset> CrashReportingTimes { get; }

    /// <summary>
    /// Takes the exception together with both a crash time and a separate expiration time.
    /// </summary>
    void ReportCrash(Exception unhandledException, DateTimeOffset crashTime, DateTimeOffset crashExpirationTime);

    void Refresh(AggregatedWorkerState newState);
}
