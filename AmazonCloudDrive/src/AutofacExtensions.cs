using System;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.Services.FilesSync.Operations;
using Autofac;
using JetBrains.Annotations;
using NullGuard;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive
{
    [ExcludeFromCodeCoverage]
    public static class AutofacExtensions
    {
        /// <summary>
        /// Throws rather than returning null, so callers can rely on a non-null service.
        /// </summary>
        public static T Invoke<T>(this LateBound<T> func)
        {
            if (func == null) throw new ArgumentNullException(nameof(func));
            T service = func.Invoke();
            if (service == null) throw new InvalidOperationException("Return value of Invoke is null.");
            return service;
        }

        /// <summary>
        /// Resolves a new operation and binds the three sync records to it; any of them may be
        /// null.
        /// </summary>
        public static T Invoke<T>(this LateBound<T> func, [CanBeNull] Node cloudNode, [CanBeNull] Node lastSyncNode, [CanBeNull] FilesSyncRecord fileSyncRecord) where T : Operation
        {
            if (func == null) throw new ArgumentNullException(nameof(func));
            T service = func.Invoke();

            // Assigned after resolution, so the operation's constructor cannot see these values.
            service.CloudNode = cloudNode;
            service.LastSyncNode = lastSyncNode;
            service.FileRecord = fileSyncRecord;

            return service;
        }

        [CanBeNull]
        public static T TryInvoke<T>(this Mutable<T> func)
        {
            if (func == null) throw new ArgumentNullException(nameof(func));
            // it might seem redundant to try-catch and then log - but the undetermined
            // nature of this function requires a runtime diagnosis more than just dumping out an exception
            try
            {
                return func.Invoke();
            }
            // the use of a parent exception here could potentially hide bugs where exceptions are thrown
            // in the constructors of the core types - however this is better than translating all
            // constructor exceptions into NullReferenceExceptions which would not be as clearly
            // diagnosed as mock/null derivative tests patch into the singletons that use mutables
            catch (Autofac.Core.DependencyResolutionException e)
            {
                Assume.ShouldNotHappen("failed to resolve " + typeof(T).Name);
                App.Logger.Fatal(e, "failed to resolve {0}.", typeof(T).Name);
                return default(T);
            }
        }
    }
}
