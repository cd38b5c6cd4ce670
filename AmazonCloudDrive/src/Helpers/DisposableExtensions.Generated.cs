/*
 * Ties subscriptions and other disposables to a CompositeDisposable, so that disposing that one
 * scope releases everything registered on it.
 */
using System.Reactive.Disposables;
using System;


namespace Amazon.CloudDrive.Helpers
{
    public static class DisposableExtensions
    {
        public static void WithScope<T>(this System.IObservable<T> source, CompositeDisposable scope)
        {
            if (source == null)
            {
                throw new ArgumentNullException("source", "[NullGuard] source is null.");
            }
            if (scope == null)
            {
                throw new ArgumentNullException("scope", "[NullGuard] scope is null.");
            }
            // Subscribes while ignoring every value, and passes the resulting subscription to the
            // generic overload below, so disposing the scope ends it.
            source.Subscribe().WithScope(scope);
        }
        public static T WithScope<T>(this T disposable, CompositeDisposable scope)
        	where T : System.IDisposable
        {
            if (disposable == null)
            {
                throw new ArgumentNullException("disposable", "[NullGuard] disposable is null.");
            }
            if (scope == null)
            {
                throw new ArgumentNullException("scope", "[NullGuard] scope is null.");
            }
            // CompositeDisposable.Add disposes the item at once if the scope has already been
            // disposed.
            scope.Add(disposable);
            // Returns the same instance, so a call can be chained and the caller keeps its type T.
            return disposable ?? throw new InvalidOperationException("[NullGuard] Return value of method 'T Amazon.CloudDrive.Helpers.DisposableExtensions::WithScope(T,System.Reactive.Disposables.CompositeDisposable)' is null.");
        }    }
}
