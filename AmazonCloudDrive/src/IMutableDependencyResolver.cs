/*
 * Extends Splat's resolver so it can be disposed, can register a factory by service type and
 * optional contract, and can attach a registration callback that returns a disposable.
 */
using System;

using Splat;

namespace Amazon.CloudDrive;

public interface IMutableDependencyResolver : IDependencyResolver, IDisposable
{
    void Register([JetBrains.Annotations.NotNull] Func<object?> factory, [JetBrains.Annotations.NotNull] Type serviceType, string? contract = null);

    IDisposable ServiceRegistrationCallback(Type serviceType, string? contract, Action<IDisposable> callback);
}
