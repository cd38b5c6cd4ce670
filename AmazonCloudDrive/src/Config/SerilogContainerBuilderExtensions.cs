using System;
using System.Diagnostics.CodeAnalysis;
using Autofac;
using Autofac.Core.Registration;
using Serilog;

namespace Amazon.CloudDrive.Config;

/// <summary>
/// Serilog container builder extensions.
/// </summary>
[ExcludeFromCodeCoverage]
public static class SerilogContainerBuilderExtensions
{
    /// <summary>
    /// Registers a Serilog module that will resolve and contextualize an <see cref="ILogger"/>
    /// instance for each autofac component that depends on ILogger.
    /// </summary>
    /// <param name="builder">ContainerBuilder that's used to build the container.</param>
    /// <param name="logger">An optional application-specific logger. Uses shared 'Log.Logger' if omitted.</param>
    /// <returns>Module registrar for fluent syntax.</returns>
    public static IModuleRegistrar RegisterLogger(this ContainerBuilder builder, ILogger? logger = null)
    {
        // Extension methods can be called as static methods with a null receiver. This check
        // reports that case as an ArgumentNullException.
        if (builder == null)
        {
            // A null logger is allowed and is passed on to the module as is.
            throw new ArgumentNullException(nameof(builder), "[NullGuard] builder is null.");
        }

        // ReSharper disable once PatternIsRedundant
        return builder.RegisterModule(new SerilogContextualLoggingModule(logger)) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Autofac.Core.Registration.IModuleRegistrar Amazon.CloudDrive.Config.SerilogContainerBuilderExtensions::RegisterLogger(Autofac.ContainerBuilder,Serilog.ILogger)' is null.");
    }
}
