using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Autofac;
using Autofac.Core;
using Autofac.Core.Registration;
using Autofac.Core.Resolving.Pipeline;
using Serilog;

namespace Amazon.CloudDrive.Config;

/// <summary>
/// Gives every component a Serilog ILogger with its own type as SourceContext, and ILogger to
/// whoever resolves it; without a logger given, the app's logger (Log.Logger) at that time.
/// </summary>
[ExcludeFromCodeCoverage]
public class SerilogContextualLoggingModule : Module
{
    private readonly ILogger? _logger;

    public SerilogContextualLoggingModule(ILogger? logger = null)
    {
        _logger = logger;
    }

    protected override void Load(ContainerBuilder builder)
    {
        builder.Register(c => _logger ?? Log.Logger).As<ILogger>().ExternallyOwned();
    }

    protected override void AttachToComponentRegistration(IComponentRegistryBuilder componentRegistry, IComponentRegistration registration)
    {
        var componentType = registration.Activator.LimitType;
        registration.PipelineBuilding += (sender, pipeline) =>
            pipeline.Use(PipelinePhase.ParameterSelection, (context, next) =>
            {
                context.ChangeParameters(context.Parameters.Append(new ResolvedParameter(
                    (parameter, c) => parameter.ParameterType == typeof(ILogger),
                    (parameter, c) => (_logger ?? Log.Logger).ForContext(componentType))));
                next(context);
            });
    }
}
