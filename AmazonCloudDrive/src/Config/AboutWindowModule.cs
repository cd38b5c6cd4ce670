/*
 * Registers the command that closes the about window with the Autofac container. No lifetime is
 * set, so each resolve creates a new command instance.
 */
using Amazon.Auth.Map;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.Url;
using Amazon.CloudDrive.Infrastructure.Url.Handlers;
using Amazon.CloudDrive.Login;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.DragDrop;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.IconOverlays;
using Amazon.CloudDrive.Services.MenuBar;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI;
using Amazon.CloudDrive.UI.AboutWindow;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DriveMainView;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.OnboardingWindow;
using Amazon.CloudDrive.UI.Preferences.Commands;
using Amazon.CloudDrive.UI.PreferencesWindow;
using Amazon.CloudDrive.UI.SelectiveSync;
using Amazon.CloudDrive.UI.StartupWindow;
using Autofac;
using JetBrains.Annotations;
using NullGuard;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Config
{
    [UsedImplicitly]
    [NullGuard(ValidationFlags.None)]
    [ExcludeFromCodeCoverage]
    public class AboutWindowModule : Module
    {
        [UsedImplicitly]
        protected override void Load(ContainerBuilder builder)
        {
            // Calls the base module first; the registration below is the only one this module
            // adds.
            base.Load(builder);

            // The command is registered under its own concrete type, not an interface, so
            // consumers must ask for CloseAboutWindowCommand itself.
            builder.RegisterType<CloseAboutWindowCommand>();
        }
    }
}
