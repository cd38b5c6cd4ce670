/*
 * Registers the preferences window command, the preferences view model and the selective sync
 * window view model with Autofac.
 */
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.UI.Preferences.Commands;
using Amazon.CloudDrive.UI.PreferencesWindow;
using Amazon.CloudDrive.UI.SelectiveSync;
using Autofac;

namespace Amazon.CloudDrive.Config;

/// <summary>An autofac module containing preferences UI type registrations.</summary>
[ExcludeFromCodeCoverage]
public class PreferencesModule : Module
{
    /// <inheritdoc />
    protected override void Load(ContainerBuilder builder)
    {
        base.Load(builder);
        // No lifetime is given, so each resolve builds a new instance of these three.
        _ = builder.RegisterType<LaunchPreferencesWindowCommand>().AsSelf();
        _ = builder.RegisterType<PreferencesViewModel>().AsSelf();
        _ = builder.RegisterType<SelectiveSyncWindowViewModel>().AsSelf();
    }
}
