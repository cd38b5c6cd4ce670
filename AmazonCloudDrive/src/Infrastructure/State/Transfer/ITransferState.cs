/*
 * Observable, disposable view of one transfer: stats, a flags state serialized by name, a
 * percentage and a summary string. EvaluateState takes nothing and returns nothing, so any effect
 * shows only through these properties and their change events.
 */
using System;
using System.ComponentModel;
using Amazon.CloudDrive.Infrastructure.State.Transfer.Stats;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Amazon.CloudDrive.Infrastructure.State.Transfer;

public interface ITransferState : INotifyPropertyChanged, INotifyPropertyChanging, IDisposable
{
    ITransferStats Stats { get; }

    [JsonConverter(typeof(StringEnumConverter))]
    AggregatedTransferState State { get; }

    int PercentageCompleted { get; }

    string StatsSummary { get; }

    void EvaluateState();
}
