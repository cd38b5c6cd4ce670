/*
 * Supplies the auth library's Panda service settings. The base URL is fixed. The retry count,
 * back-off factor, maximum back-off and network timeout are read from app settings on each
 * property access, not copied at construction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.Auth.Map.Services.Panda;

namespace Amazon.CloudDrive.Config
{
    [ExcludeFromCodeCoverage]
    public class AmazonPandaSettings : IPandaSettings
    {
        private readonly IAppSettings _appSettings;

        public AmazonPandaSettings(IAppSettings appSettings)
        {
            if (appSettings == null) {
                throw new ArgumentNullException("appSettings", "[NullGuard] appSettings is null.");
            }

            _appSettings = appSettings;
        }

        /// <summary>
        /// Unlike the other settings, this one is a constant and does not come from app settings.
        /// </summary>
        public string BaseUrl => "https://api.amazon.com";

        public int PandaServiceMaxBackOffInSeconds => _appSettings.PandaServiceMaxBackOffInSeconds;

        public double PandaServiceBackOffFactor => _appSettings.PandaServiceBackOffFactor;

        public int PandaServiceRetries => _appSettings.PandaServiceRetries;

        public int PandaNetworkTimeoutInSeconds => _appSettings.PandaNetworkTimeoutInSeconds;
    }
}
