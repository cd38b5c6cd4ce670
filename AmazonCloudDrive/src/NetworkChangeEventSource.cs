/*
 * Relays the operating system's network-availability event as a stream of true/false values,
 * staying subscribed to the static event from construction until Dispose.
 */
using System;
using System.Net.NetworkInformation;
using System.Reactive.Subjects;

namespace Amazon.CloudDrive;

/// <summary>
/// The machine's network availability changes, from the operating system.
/// </summary>
public class NetworkChangeEventSource : INetworkChangeEventSource
{
    private readonly Subject<bool> _availabilityChanged = new Subject<bool>();

    public NetworkChangeEventSource()
    {
        NetworkChange.NetworkAvailabilityChanged += OnNetworkAvailabilityChanged;
    }

    public IObservable<bool> AvailabilityChanged => _availabilityChanged;

    public void Dispose()
    {
        // The static event is detached first so no late event reaches a disposed subject;
        // completing it then lets subscribers see the end of the stream.
        NetworkChange.NetworkAvailabilityChanged -= OnNetworkAvailabilityChanged;
        _availabilityChanged.OnCompleted();
        _availabilityChanged.Dispose();
    }

    private void OnNetworkAvailabilityChanged(object sender, NetworkAvailabilityEventArgs e)
    {
        _availabilityChanged.OnNext(e.IsAvailable);
    }
}
