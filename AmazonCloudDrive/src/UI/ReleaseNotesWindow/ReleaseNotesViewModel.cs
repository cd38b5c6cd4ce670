/*
 * Builds the address of the release notes page once, at construction, and records that the current
 * release notes version has been seen. The address fills a template with a two-letter language
 * code, the app's assembly version and a list of active features. One feature gate picks both the
 * test or production template and whether features are listed or sent as none.
 * SaveReleaseNotesVersion writes through the mutable customer settings and does nothing when none
 * are available.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Resources;
using JetBrains.Annotations;
using Serilog;
using Autofac;
using NotNullAttribute = JetBrains.Annotations.NotNullAttribute;

namespace Amazon.CloudDrive.UI.ReleaseNotesWindow
{
    [ExcludeFromCodeCoverage]
    public class ReleaseNotesViewModel : ReactiveLiteObject
    {
        private readonly ILogger _logger;
        private readonly ILocalization _localization;
        private readonly Mutable<ICustomerSettings> _customerSettings;

        public ReleaseNotesViewModel([NotNull] Mutable<ICustomerSettings> customerSettings,
            [NotNull] IAppInfo appInfo,
            [NotNull] ILocalization localization,
            [NotNull] ILogger logger)
        {
            _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
            if (appInfo == null)
            {
                throw new ArgumentNullException(nameof(appInfo));
            }
            _localization = localization ?? throw new ArgumentNullException(nameof(localization));
            _logger = logger ?? throw new ArgumentNullException(nameof(logger));

            // With the gate off, the query carries the literal value none instead of a feature
            // list.
            var activeFeaturesForUrl = App.FeatureGates.IsFeatureGateEnabled("EnableNewReleaseNotes") ? App.FeatureGates.GetActiveFeaturesForUrl() : "none";
            const string test =
                "https://releasenotes-test.example/mac/releasenotes/release_notes_{0}.html?currentAppVersion={1}&activeFeatures={2}";
            const string prod =
                "https://releasenotes.example/mac/releasenotes/release_notes_{0}.html?currentAppVersion={1}&activeFeatures={2}";
            // The same gate selects the test template, so turning it on changes both the host and
            // the activeFeatures value.
            ReleaseNotesUri = new Uri(
                string.Format(App.FeatureGates.IsFeatureGateEnabled("EnableNewReleaseNotes") ? test : prod, GetLocalLanguage(),
                    appInfo.AssemblyVersion, activeFeaturesForUrl));
        }

        public Uri ReleaseNotesUri { get; }

        public void SaveReleaseNotesVersion()
        {
            var service = _customerSettings?.TryInvoke();

            // Writes only when the stored value differs, so repeated opens leave an unchanged
            // setting alone.
            if (service != null && service.ReleaseNotesVersion != 19)
            {
                service.ReleaseNotesVersion = 19;
            }
        }

        private string GetLocalLanguage()
        {
            var languageCode = "en";

            try
            {
                // Takes the first two characters of the culture string; for example, fr-CA gives
                // fr, which is used only if it appears in the supported list, otherwise en
                // remains. A culture string shorter than two characters makes Substring throw,
                // which is logged and also yields en.
                var twoLetterLanguageCode = _localization.AmazonCulture.Substring(0, 2);

                if (Constants.ReleaseNotesLanuageCodes.Contains(twoLetterLanguageCode))
                {
                    languageCode = twoLetterLanguageCode;
                }
            }
            catch (ArgumentOutOfRangeException err)
            {
                _logger.Warning(err, "Two Letter Code not available in AmazonCulture, defaulting to 'en'");
            }

            return languageCode;
        }
    }
}
