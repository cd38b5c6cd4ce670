/*
 * Contract for a disposable watcher that reports device arrival and device removal as two separate
 * observable streams sharing one argument type.
 */
using System;

namespace Amazon.CloudDrive.Services.FileSystem
{
    public interface IObservableHardwareChangeWatcher : IDisposable
    {
        IObservable<ObservableHardwareChangeWatcherArgs> DeviceArrival { get; }
        IObservable<ObservableHardwareChangeWatcherArgs> DeviceRemoval { get; }
    }
}
