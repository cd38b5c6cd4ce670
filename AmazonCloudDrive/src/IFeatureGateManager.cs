using System.Collections.Generic;
using JetBrains.Annotations;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services.Weblab.Model;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// Manages the state of all Weblab-Gated or Locally Gated features.
    /// </summary>
    public interface IFeatureGateManager
    {
        /// <summary>
        /// Read-only view of every known gate keyed by feature key.
        /// </summary>
        IReadOnlyDictionary<string, FeatureGateStatus> FeatureGateStatuses { get; }
        FeatureGateStatus GetFeatureGateStatus(string featureKey);
        /// <summary>
        /// Builds a string of active features for use in a URL.
        /// </summary>
        string GetActiveFeaturesForUrl();
        bool IsFeatureGateEnabled(string featureKey);
        /// <summary>
        /// Full dial-up is distinct from enabled, which may also cover partial exposure.
        /// </summary>
        bool IsFeatureGateFullDialUp(string featureKey);
        bool ShouldShowReleaseNotesWindow();
        /// <summary>
        /// Persists the current gate statuses, such as to the saved customer settings.
        /// </summary>
        void SaveActiveFeatureGates();

        /// <summary>
        /// Gets the Weblab Experiment for a given feature key,
        /// or null if one does not exist.
        /// </summary>
        /// <param name="featureKey">Feature key.</param>
        [CanBeNull]
        RemoteExperiment GetRemoteExperiment(string featureKey);
    }
}
