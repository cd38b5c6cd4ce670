using System;
using Autofac;
using Autofac.Core;

namespace Amazon.CloudDrive.Config;

/// <summary>A simple implementation of <see cref="ResolvedParameter"/> for testing.</summary>
public partial class SimpleResolvedParameter : ResolvedParameter
{
    /// <summary>A parameter of type dependency gets a resolved implementation instead.</summary>
    public SimpleResolvedParameter(Type dependency, Type implementation)
        : base((parameter, context) => parameter.ParameterType == dependency, (parameter, context) => context.Resolve(implementation))
    {
    }

    /// <summary> Convenience method to replace a registration with another during testing. </summary>
    /// <typeparam name="TDependency">The dependency we want to replace.</typeparam>
    /// <typeparam name="TImplementation">The implementation we should replace it with.</typeparam>
    /// <returns> A <see cref="ResolvedParameter"/> instance. </returns>
    public static SimpleResolvedParameter Replacing<TDependency, TImplementation>() =>
        // ReSharper disable once PatternIsRedundant
        new SimpleResolvedParameter(typeof(TDependency), typeof(TImplementation)) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'Amazon.CloudDrive.Config.SimpleResolvedParameter Amazon.CloudDrive.Config.SimpleResolvedParameter::Replacing()' is null.");
}
