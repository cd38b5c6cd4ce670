/*
 * Decides whether to show the sync-deprecation banner and reports its lifecycle through health and
 * business metrics. The decision combines the customer's app mode, the treatment a remote
 * experiment picks for the dial-up setting and a stored dismissal version. It is worked out once
 * in the constructor and again whenever the settings stream carries a new dial-up value. The
 * visibility setter records metrics on every assignment, then raises a change notification only
 * when the value differs.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Weblab;
using Amazon.CloudDrive.Services.Weblab.Model;
using Amazon.CloudDrive.UI.Intents;
using Serilog.Events;
using System;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;

namespace Amazon.CloudDrive.UI.SyncDeprecationBanner
{
    public class SyncDeprecationBannerViewModel : ReactiveLiteObject
    {
        private readonly IDisposable _subscription;
        private readonly ICustomerSettings _customerSettings;
        private readonly IHealthMetricService _healthMetricService;
        private readonly IRemoteExperimentHelper _remoteExperimentHelper;
        private readonly IEventService _eventService;
        /// <summary>
        /// Page name attached to every business metric and to the FAQ link intent raised from this
        /// banner.
        /// </summary>
        private const string BusinessMetricPageName = "SyncDeprecationBanner";
        private string _bannerTreatment;
        private bool _shouldShowSyncDeprecationBanner;

        public SyncDeprecationBannerViewModel(IAppSettings appSettings, 
            ICustomerSettings customerSettings, 
            IEventService eventService, 
            IRemoteExperimentHelper remoteExperimentHelper, 
            IHealthMetricService healthMetricService)
        {
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
            if (customerSettings == null) throw new ArgumentNullException(nameof(customerSettings));
            if (eventService == null) throw new ArgumentNullException(nameof(eventService));
            if (remoteExperimentHelper == null) throw new ArgumentNullException(nameof(remoteExperimentHelper));
            if (healthMetricService == null) throw new ArgumentNullException(nameof(healthMetricService));

            _customerSettings = customerSettings;
            _healthMetricService = healthMetricService;
            _remoteExperimentHelper = remoteExperimentHelper;
            _eventService = eventService;
            // The state is computed here before the subscription exists. DistinctUntilChanged
            // compares each value only with the previous one seen on Changed, so the first value
            // to arrive recomputes the state even if it matches this one.
            SetSyncBannerProperties(appSettings.ShowSyncDeprecationBannerDialUp);

            _subscription = appSettings.Changed
                .Select(settings => settings.ShowSyncDeprecationBannerDialUp)
                .DistinctUntilChanged()
                .Subscribe(dialupValue => SetSyncBannerProperties(dialupValue));
        }

        /// <summary>
        /// The subscription is released only when the object is finalised; nothing disposes it
        /// sooner (nor when the constructor threw before it was made).
        /// </summary>
        ~SyncDeprecationBannerViewModel()
        {
            _subscription?.Dispose();
        }

        void SetSyncBannerProperties(RemoteExperiment showSyncDeprecationBannerDialupValue)
        {
            // HasFlag means a mode that combines Sync with other flags still counts as sync mode.
            var isSyncMode = _customerSettings.AppMode.HasFlag(AppMode.Sync);

            BannerTreatment = _remoteExperimentHelper.GetTreatment(showSyncDeprecationBannerDialupValue);
            // All three conditions must hold: sync mode, a treatment other than "C", and a stored
            // dismissed version other than 1. For example, sync mode with treatment "T" and
            // dismissed version 0 gives true, but the same inputs with dismissed version 1 give
            // false.
            ShouldShowSyncDeprecationBanner = isSyncMode && BannerTreatment != "C" && _customerSettings.SyncBannerDismissedVersion != 1;
        }

        public bool ShouldShowSyncDeprecationBanner
        {
            get => _shouldShowSyncDeprecationBanner;
            private set
            {
                // Both metrics are added before RaiseAndSetIfChanged, so each assignment records
                // them even when the value does not change. For example, a settings change that
                // recomputes false again adds one more Dismissed metric.
                var metric = value ? HealthMetrics.SyncDeprecationBanner.Created : HealthMetrics.SyncDeprecationBanner.Dismissed;
                _healthMetricService.AddHealthMetric(metric, counterValue: 1);

                var businessMetric = value ? BusinessMetrics.ViewImpression : BusinessMetrics.ViewDismissed;
                App.AddBusinessMetric(businessMetric, 1, pageName: BusinessMetricPageName);
                this.RaiseAndSetIfChanged(ref _shouldShowSyncDeprecationBanner, value);
            }
        }

        public string BannerTreatment
        {
            get => _bannerTreatment;
            private set => this.RaiseAndSetIfChanged(ref _bannerTreatment, value);
        }

        public string SyncDeprecationBannerHeaderString => Strings.clouddrive_desktop_syncdeprecationbanner_header;

        public string SyncDeprecationBannerDescriptionString => Strings.clouddrive_desktop_syncdeprecationbanner_description;

        /// <summary>
        /// Wraps the localized learn-more text in square brackets.
        /// </summary>
        public string HyperlinkText => $"[{Strings.clouddrive_desktop_welcomewindow_learnmore}]";

        /// <summary>
        /// Adds the click metric first, then publishes a link intent tagged with the banner's page
        /// name.
        /// </summary>
        public void OnHyperlinkClicked()
        {
            _healthMetricService.AddHealthMetric(HealthMetrics.SyncDeprecationBanner.HyperlinkClicked, 1);
            _eventService.Publish(new LaunchCloudDriveLinkIntent(CloudDriveLink.SyncDeprecationFaq, BusinessMetricPageName));
        }

        public void DismissSyncBannerDeprecationMessage()
        {
            // This assignment already records a Dismissed health metric and a ViewDismissed
            // business metric, and the lines below add a second Dismissed health metric and a
            // Dismissed business metric. Storing version 1 makes the condition in
            // SetSyncBannerProperties false on every later evaluation.
            ShouldShowSyncDeprecationBanner = false;
            _customerSettings.SyncBannerDismissedVersion = 1;
            _healthMetricService.AddHealthMetric(HealthMetrics.SyncDeprecationBanner.Dismissed, 1);
            App.AddBusinessMetric(BusinessMetrics.Dismissed, 1, pageName: BusinessMetricPageName);
        }
    }
}
