using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Weblab;
using Amazon.CloudDrive.Services.Weblab.Model;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// The features gated by a remote experiment of the app settings (the RemoteExperiment
    /// properties of IAppSettings, keyed by property name): disabled under control, enabled under
    /// a treatment, full dial-up when every device gets the treatment. The statuses last saved
    /// with the customer's settings tell which features are new since then (for the release notes).
    /// </summary>
    public class FeatureGateManager : IFeatureGateManager
    {
        private static readonly PropertyInfo[] GateProperties = typeof(IAppSettings).GetProperties()
            .Where(p => p.PropertyType == typeof(RemoteExperiment))
            .ToArray();

        private readonly IAppSettings _appSettings;
        private readonly IRemoteExperimentHelper _remoteExperimentHelper;
        private readonly Mutable<ICustomerSettings> _customerSettings;

        public FeatureGateManager(IAppSettings appSettings, IRemoteExperimentHelper remoteExperimentHelper, Mutable<ICustomerSettings> customerSettings)
        {
            _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
            _remoteExperimentHelper = remoteExperimentHelper ?? throw new ArgumentNullException(nameof(remoteExperimentHelper));
            _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
        }

        public IReadOnlyDictionary<string, FeatureGateStatus> FeatureGateStatuses =>
            GateProperties.ToDictionary(p => p.Name, p => GetStatus((RemoteExperiment)p.GetValue(_appSettings)));

        public FeatureGateStatus GetFeatureGateStatus(string featureKey)
        {
            var experiment = GetRemoteExperiment(featureKey);
            return experiment == null ? FeatureGateStatus.Disabled : GetStatus(experiment);
        }

        /// <summary>
        /// The enabled features, comma separated, e.g. "EnableNewReleaseNotes,EnableWeblabClient".
        /// </summary>
        public string GetActiveFeaturesForUrl()
        {
            return Uri.EscapeDataString(string.Join(",", FeatureGateStatuses.Where(s => s.Value >= FeatureGateStatus.Enabled).Select(s => s.Key).OrderBy(k => k, StringComparer.Ordinal)));
        }

        public bool IsFeatureGateEnabled(string featureKey) => GetFeatureGateStatus(featureKey) >= FeatureGateStatus.Enabled;

        public bool IsFeatureGateFullDialUp(string featureKey) => GetFeatureGateStatus(featureKey) == FeatureGateStatus.FullDialUp;

        /// <summary>
        /// True when a feature is enabled now that was not when the statuses were last saved.
        /// </summary>
        public bool ShouldShowReleaseNotesWindow()
        {
            var saved = _customerSettings()?.FeatureGates ?? new Dictionary<string, FeatureGateStatus>();
            return FeatureGateStatuses.Any(s => s.Value >= FeatureGateStatus.Enabled
                && (!saved.TryGetValue(s.Key, out var before) || before < FeatureGateStatus.Enabled));
        }

        public void SaveActiveFeatureGates()
        {
            var settings = _customerSettings();
            if (settings != null)
            {
                settings.FeatureGates = FeatureGateStatuses.ToDictionary(s => s.Key, s => s.Value);
            }
        }

        public RemoteExperiment GetRemoteExperiment(string featureKey)
        {
            var property = GateProperties.FirstOrDefault(p => p.Name == featureKey);
            return (RemoteExperiment)property?.GetValue(_appSettings);
        }

        private FeatureGateStatus GetStatus(RemoteExperiment experiment)
        {
            if (experiment == null) return FeatureGateStatus.Disabled;
            if (experiment.TreatmentControl <= 0 && experiment.TreatmentT1 + experiment.TreatmentT2 > 0) return FeatureGateStatus.FullDialUp;

            return _remoteExperimentHelper.GetTreatment(experiment) == "C" ? FeatureGateStatus.Disabled : FeatureGateStatus.Enabled;
        }
    }
}
