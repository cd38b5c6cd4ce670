using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Amazon.CloudDrive.Services;

namespace Amazon.CloudDrive
{
    public static class DependencyResolverMixins
    {
        /// <summary>
        /// The generic version of the GetService method.
        /// </summary>
        public static T GetService<T>(this IDependencyResolver This, string contract = null)
        {
            This.ThrowArgumentNullExceptionIfNull(nameof(This));

            // A registered service that is not a T throws InvalidCastException here rather than
            // returning null.
            return (T)This.GetService(typeof(T), contract);
        }

        /// <summary>
        /// The generic version of the GetServices method.
        /// </summary>
        public static IEnumerable<T> GetServices<T>(this IDependencyResolver This, string contract = null)
        {
            This.ThrowArgumentNullExceptionIfNull(nameof(This));

            // Cast is lazy, so a service of the wrong type only throws when the sequence is
            // enumerated.
            return This.GetServices(typeof(T), contract).Cast<T>();
        }


        /// <summary>
        /// Register a callback that will fire whenever the DependencyResolver gets a new registration that
        /// matches the serviceType that you've passed in, and immediately once when the function is called.
        ///
        /// Use this method when you need to take some action each time a new service registration occurs. Your callback
        /// will never be called again if you call Dispose() on the returned IDisposable object.
        /// </summary>
        /// <param name="serviceType">The type of the service you are looking for. I.e. Type typeof(ISomeService).</param>
        /// <param name="callback">Your callback upon getting a new registration for the type specified in serviceType.</param>
        /// <returns>An IDisposable to stop your callback from receiving any future updates.</returns>
        public static IDisposable ServiceRegistrationCallback(this IMutableDependencyResolver This, Type serviceType, Action<IDisposable> callback)
        {
            This.ThrowArgumentNullExceptionIfNull(nameof(This));
            serviceType.ThrowArgumentNullExceptionIfNull(nameof(serviceType));
            callback.ThrowArgumentNullExceptionIfNull(nameof(callback));

            // Forwards with a null contract, so only registrations without a contract are
            // observed.
            return This.ServiceRegistrationCallback(serviceType, null, callback);
        }


        public static void Register<T>(this IMutableDependencyResolver This, Func<T> factory, string contract = null)
        {
            This.ThrowArgumentNullExceptionIfNull(nameof(This));
            factory.ThrowArgumentNullExceptionIfNull(nameof(factory));

            // Wraps the factory, so it runs on every resolution and each call may produce a new
            // instance.
            This.Register(() => factory(), typeof(T), contract);
        }

        public static void RegisterConstant(
            this IMutableDependencyResolver This, object value, Type serviceType, string contract = null)
        {
            This.ThrowArgumentNullExceptionIfNull(nameof(This));
            // A null constant is rejected, since resolving it could not be told apart from a
            // missing registration.
            value.ThrowArgumentNullExceptionIfNull(nameof(value));
            serviceType.ThrowArgumentNullExceptionIfNull(nameof(serviceType));

            // The same captured object is returned on every resolution.
            This.Register(() => value, serviceType, contract);
        }

        public static void RegisterConstant<T>(this IMutableDependencyResolver This, T value, string contract = null)
        {
            This.ThrowArgumentNullExceptionIfNull(nameof(This));
            value.ThrowArgumentNullExceptionIfNull(nameof(value));

            This.RegisterConstant(value, typeof(T), contract);
        }

        public static void RegisterLazySingleton(
            this IMutableDependencyResolver This, Func<object> valueFactory, Type serviceType, string contract = null)
        {
            This.ThrowArgumentNullExceptionIfNull(nameof(This));
            valueFactory.ThrowArgumentNullExceptionIfNull(nameof(valueFactory));
            serviceType.ThrowArgumentNullExceptionIfNull(nameof(serviceType));

            // ExecutionAndPublication runs the factory at most once even under concurrent first
            // resolutions. If the factory throws, Lazy caches that exception and rethrows it on
            // every later resolution.
            var val = new Lazy<object>(valueFactory, LazyThreadSafetyMode.ExecutionAndPublication);
            This.Register(() => val.Value, serviceType, contract);
        }

        public static void RegisterLazySingleton<T>(
            this IMutableDependencyResolver This, Func<T> valueFactory, string contract = null)
        {
            This.ThrowArgumentNullExceptionIfNull(nameof(This));
            valueFactory.ThrowArgumentNullExceptionIfNull(nameof(valueFactory));

            // Delegates to the non-generic overload, so the single instance is keyed by typeof(T).
            This.RegisterLazySingleton(() => valueFactory(), typeof(T), contract);
        }
    }
}
