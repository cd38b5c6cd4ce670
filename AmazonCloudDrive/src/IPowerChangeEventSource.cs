/*
 * Publishes sleep, resume and sign-out events as observables, and can be disposed.
 */
using System;

namespace Amazon.CloudDrive;

public interface IPowerChangeEventSource: IDisposable
{
    IObservable<object> Sleeping { get; }
    IObservable<object> Resuming { get; }
    IObservable<object> SigningOut { get; }
}
