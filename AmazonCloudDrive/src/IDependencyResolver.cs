/*
 * Resolves one or all services by type and an optional contract name, and it is disposable.
 */
using System;
using System.Collections.Generic;

namespace Amazon.CloudDrive
{
    public interface IDependencyResolver : IDisposable
    {
        object GetService(Type serviceType, string contract = null);

        IEnumerable<object> GetServices(Type serviceType, string contract = null);
    }
}
