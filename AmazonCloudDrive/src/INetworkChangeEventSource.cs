using System;

namespace Amazon.CloudDrive;

/// <summary>
/// Tells when the machine's network comes and goes: true when a network is available.
/// </summary>
public interface INetworkChangeEventSource : IDisposable
{
    IObservable<bool> AvailabilityChanged { get; }
}
