/*
 * Reads update settings from a JSON document and converts each value to the property's type. Each
 * key is looked up first in the customer's regional entry and then at the top level. Every
 * property goes through Get, so a missing, null or unconvertible value gives that property's
 * default instead of throwing. Source is fixed to S3 whatever the document holds.
 */
using System;
using Amazon.CloudDrive.Infrastructure;
using Newtonsoft.Json.Linq;

namespace Amazon.CloudDrive.StartupTasks
{
    /// <summary>
    /// An update document from the updates host:
    /// {"arguments": "--sourceUrl=... --manifestUrl=...", "stubInstallerUrl": "...", "dialUpValue": 100,
    ///  "autoUpdateAfterTimeInSeconds": 1800, "notifyUpdateForSync": false, "regions": {"EU": {...}}}.
    /// The customer's region entry wins over the top-level values. An update exists when the
    /// document names installer arguments.
    /// </summary>
    public class S3UpdateSettings : IUpdateSettings
    {
        /// <summary>
        /// Returned by StubInstallerUrl when neither the regional entry nor the top level holds a
        /// usable value.
        /// </summary>
        public const string DefaultStubInstallerUrl = "https://downloads.example/mac/InstallerApp.zip";

        private readonly JObject _settings;
        private readonly JObject _regional;
        private readonly IAppSettings _appSettings;

        public S3UpdateSettings(JObject settings, string region, IAppSettings appSettings)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings), "[NullGuard] settings is null.");
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings), "[NullGuard] appSettings is null.");
            // _regional stays null when the region is null or empty, when "regions" is missing or
            // is not an object, or when it has no object under that region key. Get then reads
            // only the top level.
            _regional = string.IsNullOrEmpty(region) ? null : (_settings["regions"] as JObject)?[region] as JObject;
        }

        public string StubInstallerUrl => Get("stubInstallerUrl", DefaultStubInstallerUrl);

        public string Arguments => Get<string>("arguments", null);

        public int DialUpValue => Get("dialUpValue", 100);

        /// <summary>
        /// The fallback is read from app settings on each access, so a change there shows without
        /// rebuilding this object.
        /// </summary>
        public int AutoUpdateAfterTimeInSeconds => Get("autoUpdateAfterTimeInSeconds", _appSettings.DefaultAutoUpdateAfterTimeInSeconds);

        /// <summary>
        /// A null, empty or whitespace-only Arguments value means no update, whatever the other
        /// keys hold.
        /// </summary>
        public bool UpdateExists => !string.IsNullOrWhiteSpace(Arguments);

        public bool NotifyUpdateForSync => Get("notifyUpdateForSync", false);

        public Pivots.Source Source => Pivots.Source.S3;

        private T Get<T>(string key, T defaultValue)
        {
            // A key present in the regional entry shadows the top-level one. A regional value of
            // JSON null is a token, not C# null, so it does not fall through to the top level; the
            // next check turns it into the default.
            var token = _regional?[key] ?? _settings[key];
            if (token == null || token.Type == JTokenType.Null) return defaultValue;

            try
            {
                // A value of the wrong shape fails here and yields the default. For example,
                // "dialUpValue": "abc" gives 100.
                return token.ToObject<T>();
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
