/*
 * Turns three workspace notifications into streams that carry the notification arguments:
 * will-sleep feeds Sleeping, did-wake feeds Resuming and will-power-off feeds SigningOut. The
 * constructor registers the observers and keeps them so Dispose can remove them.
 */
using System;
using System.Reactive.Subjects;
using AppKit;

namespace Amazon.CloudDrive;

/// <summary>
/// Sleep, wake and power-off (the user signing out or shutting down) of the machine, from the
/// workspace notifications.
/// </summary>
public class PowerChangeEventSource : IPowerChangeEventSource
{
    private readonly Subject<object> _sleeping = new Subject<object>();
    private readonly Subject<object> _resuming = new Subject<object>();
    private readonly Subject<object> _signingOut = new Subject<object>();
    private readonly IDisposable[] _observers;

    public PowerChangeEventSource()
    {
        _observers = new IDisposable[]
        {
            NSWorkspace.Notifications.ObserveWillSleep((o, e) => _sleeping.OnNext(e)),
            NSWorkspace.Notifications.ObserveDidWake((o, e) => _resuming.OnNext(e)),
            NSWorkspace.Notifications.ObserveWillPowerOff((o, e) => _signingOut.OnNext(e))
        };
    }

    public IObservable<object> Sleeping => _sleeping;

    public IObservable<object> Resuming => _resuming;

    public IObservable<object> SigningOut => _signingOut;

    public void Dispose()
    {
        // The observers are removed first so no notification reaches a disposed subject; the
        // subjects are then disposed without OnCompleted, so subscribers see no completion.
        foreach (var observer in _observers)
        {
            observer?.Dispose();
        }

        _sleeping.Dispose();
        _resuming.Dispose();
        _signingOut.Dispose();
    }
}
