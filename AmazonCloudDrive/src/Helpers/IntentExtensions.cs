using System;
using System.Reactive;
using NullGuard;
using Amazon.CloudDrive.Services.Events;

namespace Amazon.CloudDrive.Helpers;

/// <summary>
/// Bridges observable streams to App.EventService so view models can publish events as a side
/// effect.
/// </summary>
public static class IntentExtensions
{
    /// <summary>
    /// Relays values from an IObservable to the CloudDriveEventService.
    /// This is the observable version of App.EventService.Publish, and provides a way to use
    /// those values in a view model in a "side effect" subscription fashion.
    /// </summary>
    /// <param name="source">The source observable</param>
    /// <returns>A disposable that can be used to stop the relaying side effect</returns>
    public static IDisposable PublishIntent<TIntent>(
        this IObservable<Unit> source)
        where TIntent : ICloudDriveEvent, new()
    {
        if (source == null) throw new ArgumentNullException(nameof(source));
        return source.PublishIntent(() => new TIntent())
                   ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(IDisposable)} {nameof(IntentExtensions)}::{nameof(PublishIntent)}({nameof(IObservable<Unit>)})' is null.");
    }

    /// <summary>
    /// A fresh event is built on every emission, so subscribers never share one instance.
    /// </summary>
    public static IDisposable PublishIntent<TIntent>(
        this IObservable<Unit> source,
        Func<TIntent> createIntent)
        where TIntent : ICloudDriveEvent
    {
        if (source == null) throw new ArgumentNullException(nameof(source));
        if (createIntent == null) throw new ArgumentNullException(nameof(createIntent));
        // Disposing the returned subscription stops publishing; errors from the source are not
        // handled here.
        return source.Subscribe(_ => App.EventService.Publish(createIntent()))
               ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(IDisposable)} {nameof(IntentExtensions)}::{nameof(PublishIntent)}({nameof(IObservable<Unit>)},{nameof(Func<TIntent>)})' is null.");
    }

    /// <summary>
    /// Like the overload above, but the emitted value is passed in to build the event.
    /// </summary>
    public static IDisposable PublishIntent<TValue, TIntent>(
        this IObservable<TValue> source,
        Func<TValue, TIntent> createIntent)
        where TIntent : ICloudDriveEvent
    {
        if (source == null) throw new ArgumentNullException(nameof(source));
        if (createIntent == null) throw new ArgumentNullException(nameof(createIntent));
        return source.Subscribe(value => App.EventService.Publish(createIntent(value)))
               ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{nameof(IDisposable)} {nameof(IntentExtensions)}::{nameof(PublishIntent)}({nameof(IObservable<object>)},{nameof(Func<object, object>)})' is null.");
    }
}
