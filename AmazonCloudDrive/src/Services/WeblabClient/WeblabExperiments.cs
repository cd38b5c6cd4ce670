using System.Collections.Generic;
using Amazon.Weblab.Client;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.WeblabClient
{
    public static class WeblabExperiments
    {
        /// <summary>
        /// Source for periodic refresh; each entry gets one native call per cycle.
        /// </summary>
        public static readonly List<WeblabExperiment> RegisteredExperiments = [];
        /// <summary>
        /// When set, it replaces RegisteredExperiments entirely.
        /// </summary>
        private static List<WeblabExperiment> TestOverrideExperiments = null;

        /// <summary>
        /// Get the test override experiments if we're running tests, otherwise the registered experiments.
        /// Since WeblabDesktopClient only fetches predefined experiments, this methods makes sure we can run UI Unit tests with any test experiment.
        /// </summary>
        /// <returns></returns>
        [NotNull]
        [Pure]
        public static List<WeblabExperiment> GetRegisteredExperiments()
        {
            // Returns the list itself, not a copy, so callers see later additions.
            return TestOverrideExperiments ?? RegisteredExperiments;
        }
    }
}
