/*
 * Reports service availability both as a current flag and as a stream of events, with an optional
 * kill message. CheckAvailability re-checks asynchronously, and WaitUntilServiceIsAvailable takes
 * a timeout in milliseconds, as a TimeSpan, or none.
 */
using System;
using System.Threading.Tasks;

using Amazon.CloudDrive.Infrastructure;

using JetBrains.Annotations;

namespace Amazon.CloudDrive;

public interface IServiceDetector : IObservable<ServiceAvailabilityEventArgs>
{
    bool IsAvailable { get; }

#nullable disable
    [CanBeNull]
    KillMessageSettings AvailabilityMessage { get; }
#nullable enable

    Task<bool> CheckAvailability();

    IObservable<ServiceAvailabilityEventArgs> WaitUntilServiceIsAvailable(int timeoutMilliseconds);

    IObservable<ServiceAvailabilityEventArgs> WaitUntilServiceIsAvailable(TimeSpan timeout);

    IObservable<ServiceAvailabilityEventArgs> WaitUntilServiceIsAvailable();
}
