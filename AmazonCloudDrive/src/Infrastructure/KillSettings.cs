namespace Amazon.CloudDrive.Infrastructure
{
    using System;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// A kill-switch or service-status document:
    /// {"dialUpValue": 40, "message": "...", "information": "...", "link": "...",
    ///  "regions": {"EU": {"message": "...", ...}}}.
    /// The customer's region entry wins over the top-level values, which win over the defaults.
    /// DialUpValue is a percentage of devices (0-100); it is 100, every device, when absent.
    /// </summary>
    public class KillSettings
    {
        public const uint AllDevices = 100;

        private readonly JObject _settings;
        private readonly JObject _regional;

        public KillSettings(JObject settings, string region)
        {
            _settings = settings ?? throw new ArgumentNullException(nameof(settings), "[NullGuard] settings is null.");
            _regional = string.IsNullOrEmpty(region) ? null : (_settings["regions"] as JObject)?[region] as JObject;
        }

        public uint DialUpValue => Get("dialUpValue", AllDevices);

        public KillMessageSettings GetRegionalKillMessageSettings(KillMessageSettings defaultSettings)
        {
            if (defaultSettings == null) throw new ArgumentNullException(nameof(defaultSettings), "[NullGuard] defaultSettings is null.");

            return new KillMessageSettings
            {
                Message = Get("message", defaultSettings.Message),
                Information = Get("information", defaultSettings.Information),
                Link = Get("link", defaultSettings.Link)
            };
        }

        private T Get<T>(string key, T defaultValue)
        {
            var token = _regional?[key] ?? _settings[key];
            if (token == null || token.Type == JTokenType.Null) return defaultValue;

            try
            {
                return token.ToObject<T>();
            }
            catch (Exception)
            {
                return defaultValue;
            }
        }
    }
}
