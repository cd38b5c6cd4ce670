/*
 * Exposes update settings derived from a Deployment. The installer arguments are built once in the
 * constructor, and an update counts as existing only when both deployment URLs were present. The
 * other values are fixed, except the auto-update delay, which is read from app settings on each
 * access.
 */
namespace Amazon.CloudDrive.Infrastructure
{
    using System;
    using JetBrains.Annotations;
    using Services.CloudDrive.Model;

    public sealed class DeploymentSettings : IUpdateSettings
    {
        private readonly IAppSettings _appSettings;
        private readonly string _arguments;

        public DeploymentSettings(Deployment deployment, IAppSettings appSettings)
        {
            if (deployment == null) throw new ArgumentNullException(nameof(deployment), "[NullGuard] deployment is null.");
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings), "[NullGuard] appSettings is null.");

            _appSettings = appSettings;
            _arguments = GetArguments(deployment);
        }

        public string StubInstallerUrl => "https://downloads.example/mac/InstallerApp.zip";

        public string Arguments => _arguments;

        public int DialUpValue => 100;

        public int AutoUpdateAfterTimeInSeconds => _appSettings.DefaultAutoUpdateAfterTimeInSeconds;

        public bool UpdateExists => !string.IsNullOrWhiteSpace(Arguments);

        public bool NotifyUpdateForSync => false;

        public Pivots.Source Source => Pivots.Source.Deployment;

        [CanBeNull]
        private string GetArguments(Deployment deployment)
        {
            // Both URLs must be non-empty; for SourceUrl s and ManifestUrl m the result is
            // "--sourceUrl=s --manifestUrl=m", with values inserted unquoted. Otherwise null,
            // which makes UpdateExists false.
            if (!(string.IsNullOrEmpty(deployment.SourceUrl) || string.IsNullOrEmpty(deployment.ManifestUrl)))
            {
                return $"--sourceUrl={deployment.SourceUrl} --manifestUrl={deployment.ManifestUrl}";
            }

            return null;
        }
    }
}
