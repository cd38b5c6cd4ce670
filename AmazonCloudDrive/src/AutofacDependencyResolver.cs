/*
 * Serves the app's resolver calls from two places: factories registered at run time, kept per
 * (type, contract) in registration order, and the Autofac container. GetService prefers the latest
 * runtime factory and falls back to the container. GetServices returns the container's instances
 * followed by every runtime factory's. Register appends a factory, makes the container forget its
 * cached answers for that type, then fires the registration callbacks. A single lock, the
 * registrations dictionary itself, guards both dictionaries and is shared with
 * RuntimeRegistrationSource when the container has one, so both sides see the same factories.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autofac;
using Autofac.Builder;
using Autofac.Core;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// The app's dependency resolver (Locator.Current/CurrentMutable): answers from the Autofac
    /// container built by App, and takes registrations made at run time (App, the logger sinks,
    /// the signed-in customer), which win over the container's, the latest first. When the
    /// container was built with a RuntimeRegistrationSource, the container sees them too, so
    /// components made later get them injected.
    /// </summary>
    public class AutofacDependencyResolver : IMutableDependencyResolver
    {
        private readonly IContainer _container;
        private readonly object _lock;
        private readonly Dictionary<(Type, string), List<Func<object>>> _registrations;
        private readonly Dictionary<(Type, string), List<Action<IDisposable>>> _callbacks = new Dictionary<(Type, string), List<Action<IDisposable>>>();

        public AutofacDependencyResolver(IContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
            _registrations = container.ComponentRegistry.Sources.OfType<RuntimeRegistrationSource>().FirstOrDefault()?.Registrations
                ?? new Dictionary<(Type, string), List<Func<object>>>();
            // The dictionary doubles as the lock because RuntimeRegistrationSource locks on that
            // same object; a separate lock object here would leave the two sides unsynchronised.
            _lock = _registrations;
        }

        public object GetService(Type serviceType, string contract = null)
        {
            if (serviceType == null)
                throw new ArgumentNullException(nameof(serviceType));

            Func<object> factory = null;
            lock (_lock)
            {
                // The latest registration wins: after registering A and then B for (T, null), B's
                // factory answers.
                if (_registrations.TryGetValue((serviceType, contract), out var factories))
                    factory = factories.Last();
            }

            // The factory runs outside the lock, so a factory that itself resolves through this
            // resolver doesn't keep other threads waiting.
            if (factory != null)
                return factory();

            // With no runtime factory, ResolveOptional returns null instead of throwing when the
            // container lacks the service; a contract is looked up as an Autofac keyed service
            // with that string as its key.
            return contract == null
                ? _container.ResolveOptional(serviceType)
                : _container.ResolveOptionalService(new KeyedService(contract, serviceType));
        }

        public IEnumerable<object> GetServices(Type serviceType, string contract = null)
        {
            if (serviceType == null)
                throw new ArgumentNullException(nameof(serviceType));

            List<Func<object>> factories;
            lock (_lock)
            {
                // Copied under the lock so the factories can be called after it is released, even
                // while Register appends to the list.
                factories = _registrations.TryGetValue((serviceType, contract), out var list) ? list.ToList() : new List<Func<object>>();
            }

            var enumerableType = typeof(IEnumerable<>).MakeGenericType(serviceType);
            var fromContainer = contract == null
                ? (IEnumerable<object>)_container.Resolve(enumerableType)
                : (IEnumerable<object>)_container.ResolveKeyed(contract, enumerableType);

            // Container instances come first, then the runtime ones in registration order; ToList
            // runs every factory now rather than at enumeration.
            return fromContainer.Concat(factories.Select(f => f())).ToList();
        }

        public void Register(Func<object> factory, Type serviceType, string contract = null)
        {
            if (factory == null)
                throw new ArgumentNullException(nameof(factory));
            if (serviceType == null)
                throw new ArgumentNullException(nameof(serviceType));

            List<Action<IDisposable>> callbacks;
            lock (_lock)
            {
                if (!_registrations.TryGetValue((serviceType, contract), out var factories))
                    _registrations[(serviceType, contract)] = factories = new List<Func<object>>();
                factories.Add(factory);

                // The callbacks are copied under the lock and run after it, so a callback that
                // disposes its handle or registers again doesn't change the list being walked.
                callbacks = _callbacks.TryGetValue((serviceType, contract), out var list) ? list.ToList() : new List<Action<IDisposable>>();
            }

            // Without this, a service the container already asked RuntimeRegistrationSource for,
            // and got nothing, would keep resolving to nothing.
            ForgetAnswersFor(serviceType);

            foreach (var callback in callbacks)
                callback(new CallbackHandle(this, serviceType, contract, callback));
        }

        /// <summary>
        /// Autofac asks the registration sources once a service and keeps the answer. A service
        /// asked for before it was registered here (the customer, before sign-in) is forgotten,
        /// with the services built on it (Lazy, IEnumerable, ...), so the container asks again.
        /// </summary>
        private void ForgetAnswersFor(Type serviceType)
        {
            const System.Reflection.BindingFlags Private = System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance;
            // Reads Autofac's private cache of per-service answers by reflection; if either field
            // is not found, nothing is forgotten.
            var tracker = _container.ComponentRegistry.GetType().GetField("_registeredServicesTracker", Private)?.GetValue(_container.ComponentRegistry);
            if (tracker?.GetType().GetField("_serviceInfo", Private)?.GetValue(tracker) is not System.Collections.IDictionary answers)
                return;

            foreach (var service in answers.Keys.OfType<IServiceWithType>().ToList())
            {
                var type = service.ServiceType;
                // Only top-level generic arguments count: registering ICustomerInfo forgets
                // ICustomerInfo, Lazy<ICustomerInfo> and IEnumerable<ICustomerInfo>, but not
                // Func<Lazy<ICustomerInfo>>. Keyed and unkeyed answers for the type are both
                // removed.
                if (type == serviceType || type.IsGenericType && type.GetGenericArguments().Contains(serviceType))
                    answers.Remove(service);
            }
        }

        public IDisposable ServiceRegistrationCallback(Type serviceType, string contract, Action<IDisposable> callback)
        {
            if (serviceType == null)
                throw new ArgumentNullException(nameof(serviceType));
            if (callback == null)
                throw new ArgumentNullException(nameof(callback));

            var handle = new CallbackHandle(this, serviceType, contract, callback);
            int existing;
            lock (_lock)
            {
                if (!_callbacks.TryGetValue((serviceType, contract), out var callbacks))
                    _callbacks[(serviceType, contract)] = callbacks = new List<Action<IDisposable>>();
                callbacks.Add(callback);

                existing = _registrations.TryGetValue((serviceType, contract), out var factories) ? factories.Count : 0;
            }

            // Called once for each registration already made, then for each new one.
            var registered = contract == null ? _container.IsRegistered(serviceType) : _container.IsRegisteredWithKey(contract, serviceType);
            // Example: two runtime registrations plus one in the container call the callback three
            // times before this returns; a service registered nowhere calls it zero times, and it
            // waits for Register.
            for (var i = 0; i < existing + (registered ? 1 : 0); i++)
                callback(handle);

            return handle;
        }

        public void Dispose()
        {
            lock (_lock)
            {
                _registrations.Clear();
                _callbacks.Clear();
            }

            // The shared registrations are cleared first. Disposing the container then disposes
            // the components it owns, but not the instances made by runtime factories, which are
            // ExternallyOwned.
            _container.Dispose();
        }

        /// <summary>
        /// Lets the container resolve what was registered on the resolver at run time. Autofac
        /// asks it once a service, the first time the service is wanted.
        /// </summary>
        public sealed class RuntimeRegistrationSource : IRegistrationSource
        {
            internal Dictionary<(Type, string), List<Func<object>>> Registrations { get; } = new Dictionary<(Type, string), List<Func<object>>>();

            public bool IsAdapterForIndividualComponents => false;

            public IEnumerable<IComponentRegistration> RegistrationsFor(Service service, Func<Service, IEnumerable<ServiceRegistration>> registrationAccessor)
            {
                // Only string keys map to a contract; any other key or service kind gets no
                // registration from this source.
                var key = service switch
                {
                    KeyedService keyed when keyed.ServiceKey is string contract => (keyed.ServiceType, contract),
                    TypedService typed => (typed.ServiceType, null),
                    _ => (null, null)
                };

                lock (Registrations)
                {
                    // An empty answer is kept by Autofac until ForgetAnswersFor removes it.
                    if (key.Item1 == null || !Registrations.ContainsKey(key)) return Array.Empty<IComponentRegistration>();
                }

                // The delegate looks up the latest factory at each resolve, so a later Register
                // takes effect without Autofac asking this source again.
                return new[] { RegistrationBuilder.ForDelegate(key.Item1, (context, parameters) => LatestFactory(key)())
                    .As(service).ExternallyOwned().CreateRegistration() };
            }

            private Func<object> LatestFactory((Type, string) key)
            {
                lock (Registrations) return Registrations[key].Last();
            }
        }

        private sealed class CallbackHandle : IDisposable
        {
            private readonly AutofacDependencyResolver _resolver;
            private readonly Type _serviceType;
            private readonly string _contract;
            private readonly Action<IDisposable> _callback;

            public CallbackHandle(AutofacDependencyResolver resolver, Type serviceType, string contract, Action<IDisposable> callback)
            {
                _resolver = resolver;
                _serviceType = serviceType;
                _contract = contract;
                _callback = callback;
            }

            public void Dispose()
            {
                lock (_resolver._lock)
                {
                    if (_resolver._callbacks.TryGetValue((_serviceType, _contract), out var callbacks))
                        callbacks.Remove(_callback);
                }
            }
        }
    }
}
