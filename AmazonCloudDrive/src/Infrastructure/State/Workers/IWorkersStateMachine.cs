/*
 * Controls workers by type through async operations that return bool, and exposes each worker's
 * state in an observable collection plus one GlobalState serialized by name. Generic constraints
 * split the operations: any IWorker type can be added and started, stopped or restarted. Only
 * IPausableWorker types can be paused, resumed or interrupted, and only IRefreshableWorker types
 * refreshed. The All variants take no type argument, and StopAll can be narrowed by an optional
 * predicate over IWorker.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using Amazon.CloudDrive.Workers;
using DynamicData.Binding;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace Amazon.CloudDrive.Infrastructure.State.Workers;

// every method on This can return false if the worker manager can't fulfill the request.
public interface IWorkersStateMachine : INotifyPropertyChanged, INotifyPropertyChanging, IDisposable
{
    IObservableCollection<IWorkerState> WorkerStates { get; }
    public Task<bool> AddAndStart<TWorker>() where TWorker : class, IWorker;

    public Task<bool> Stop<TWorker>() where TWorker : class, IWorker;

    public Task<bool> Restart<TWorker>([CanBeNull] Action intermediateAction = null) where TWorker : class, IWorker;

    public Task<bool> Pause<TWorker>(PauseSource pauseSource) where TWorker : class, IPausableWorker;

    /// <summary>
    /// The filter defaults to null, and because PauseSource is a flags enum, one filter value can
    /// combine sources such as UserAndNetworkPaused.
    /// </summary>
    public Task<bool> Resume<TWorker>([CanBeNull] PauseSource? pauseSourceFilter = null) where TWorker : class, IPausableWorker;

    public Task<bool> Interrupt<TWorker>(PauseSource pauseSource, [CanBeNull] Action intermediateAction = null, Action<TWorker> preAction = null) where TWorker : class, IPausableWorker;

    public Task<bool> Refresh<TWorker>() where TWorker : class, IRefreshableWorker;

    public Task<bool> PauseAll(PauseSource source);

    public Task<bool> ResumeAll([CanBeNull] PauseSource? pauseSourceFilter = null);

    public Task<bool> StopAll([CanBeNull] Func<IWorker, bool> workersToStopPredicate = null);

    public Task<bool> RefreshAll();

    [JsonConverter(typeof(StringEnumConverter))]
    public AggregatedWorkerState GlobalState { get; }
}
