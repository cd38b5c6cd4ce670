/*
 * Decides whether to show a banner asking sync users to move to backup, and turns the banner's
 * clicks into published events and metrics. Visibility and the learn-more text are recomputed
 * together at construction and whenever the app settings' banner flag or the customer's app mode
 * changes. The banner shows only when the remote experiment returns treatment "T1" for the
 * configured flag, the app mode includes Sync, and sync has not yet been migrated. Clicks publish
 * a link intent or a SyncToBackupMigrationIntent through the event service and record health
 * metrics.
 */
using System;
using System.Reactive.Linq;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Weblab;
using Amazon.CloudDrive.UI.Intents;
using ReactiveUI;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.SyncToBackupMigrationBanner;

public class SyncToBackupMigrationBannerViewModel : ReactiveLiteObject
{
    public SyncToBackupMigrationBannerViewModel(
        IAppSettings appSettings,
        IRemoteExperimentHelper remoteExperimentHelper,
        ICustomerSettings customerSettings,
        IHealthMetricService healthMetricService,
        IBusinessMetricService businessMetricService,
        IEventService eventService)
    {
        _learnMoreLinkString = string.Empty;
        _appSettings = appSettings ?? throw new ArgumentNullException(nameof(appSettings));
        _remoteExperimentHelper = remoteExperimentHelper ?? throw new ArgumentNullException(nameof(remoteExperimentHelper));
        _customerSettings = customerSettings ?? throw new ArgumentNullException(nameof(customerSettings));
        _healthMetricService = healthMetricService ?? throw new ArgumentNullException(nameof(healthMetricService));
        _eventService = eventService ?? throw new ArgumentNullException(nameof(eventService));
        _businessMetricService = businessMetricService ?? throw new ArgumentNullException(nameof(businessMetricService));

        // DistinctUntilChanged means a settings change triggers a refresh only when the banner
        // flag value differs from the last one seen; edits to other settings are ignored.
        _subscription = _appSettings.Changed
            .Select(settings => settings.ShowSyncToBackupMigrationBanner)
            .DistinctUntilChanged()
            .Subscribe(_ => RefreshBannerState());
        
        // Same pattern for the customer's app mode, so moving in or out of Sync re-evaluates the
        // banner.
        _customerSettingsSubscription = _customerSettings.Changed
            .Select(settings => settings.AppMode)
            .DistinctUntilChanged()
            .Subscribe(_ => RefreshBannerState());

        // Evaluates once up front so both bound properties are correct without waiting for a
        // change notification.
        RefreshBannerState();
    }

    ~SyncToBackupMigrationBannerViewModel()
    {
        _subscription?.Dispose();
    }

    public bool ShouldShowSyncToBackupMigrationBanner
    {
        get => _shouldShowSyncToBackupMigrationBanner;
        // RaiseAndSetIfChanged notifies bound views only when the value actually flips.
        set => this.RaiseAndSetIfChanged(ref _shouldShowSyncToBackupMigrationBanner, value);
    }

    private void RefreshBannerState()
    {
        UpdateLearnMoreLinkString();
        UpdateBannerVisiblity();
    }

    private void UpdateBannerVisiblity()
    {
        // Example: treatment "T1", an AppMode containing Sync among other flags, and
        // HasSyncBeenMigratedToBackup false gives true; any other treatment string, a mode without
        // Sync, or a completed migration gives false.
        ShouldShowSyncToBackupMigrationBanner = _remoteExperimentHelper.GetTreatment(_appSettings.ShowSyncToBackupMigrationBanner) == "T1" &&
                                              _customerSettings.AppMode.HasFlag(AppMode.Sync) &&
                                              !_customerSettings.HasSyncBeenMigratedToBackup;
    }

    public string SyncToBackupMigrationBannerHeaderString => Strings.clouddrive_desktop_sync_to_backup_migration_banner_title;

    public string SyncToBackupMigrationBannerDeprecationDescriptionString => Strings.clouddrive_desktop_sync_to_backup_migration_banner_description_deprecation;
    
    public string SyncToBackupMigrationBannerMigrationDescriptionString => Strings.clouddrive_desktop_sync_to_backup_migration_banner_description_migration;
    
    public string SyncToBackupMigrationBannerLinkString => Strings.clouddrive_desktop_sync_to_backup_migration_banner_link;

    /// <summary>
    /// An empty or null FAQ path yields an empty label, so no learn-more text is offered; otherwise
    /// the localized learn-more text is used.
    /// </summary>
    private void UpdateLearnMoreLinkString() =>
        LearnMoreLinkString = string.IsNullOrEmpty(_appSettings.SyncDeprecationFAQLinkPath)
            ? string.Empty
            : Strings.clouddrive_desktop_welcomewindow_learnmore;

    public string LearnMoreLinkString
    {
        get => _learnMoreLinkString;
        private set => this.RaiseAndSetIfChanged(ref _learnMoreLinkString, value);
    }
    
    /// <summary>
    /// Reads the path at click time: an empty path makes the click do nothing, with no intent or
    /// metric. Otherwise it publishes a help-content link tagged with the page name, then records
    /// the click.
    /// </summary>
    public void OnLearnMoreLinkClicked()
    {
        var linkPath = _appSettings.SyncDeprecationFAQLinkPath;
        if (!string.IsNullOrEmpty(linkPath))
        {
            _eventService.Publish(new LaunchCloudDriveLinkIntent(new CloudDriveLink(linkPath, CloudDriveLinkDestination.HelpContent), BusinessMetricPageName));
            _healthMetricService.AddHealthMetric(HealthMetrics.SyncToBackupMigrationBanner.LearnMoreButtonClicked);
        }
    }

    /// <summary>
    /// Records the start-migration metric, then publishes the migration intent for its subscribers
    /// to handle.
    /// </summary>
    public void OpenDialogCommand()
    {
        _healthMetricService.AddHealthMetric(HealthMetrics.SyncToBackupMigrationBanner.StartMigrationClicked);
        var syncToBackupMigrationIntent = new SyncToBackupMigrationIntent();
        _eventService.Publish(syncToBackupMigrationIntent);
    }

    /// <summary>
    /// Does not check ShouldShowSyncToBackupMigrationBanner, so each call records one health metric
    /// and one business metric.
    /// </summary>
    public void RecordSeenMetrics()
    {
        _healthMetricService.AddHealthMetric(HealthMetrics.SyncToBackupMigrationBanner.Shown);
        _businessMetricService.AddBusinessMetric(BusinessMetrics.SeenBanner, pageName: BusinessMetricPageName);
    }
    
    /// <summary>
    /// Used both as the business-metric page name and as the EventTag of the launched learn-more
    /// link.
    /// </summary>
    private const string BusinessMetricPageName = "SyncToBackupMigrationBanner";

    private readonly IAppSettings _appSettings;
    private readonly IRemoteExperimentHelper _remoteExperimentHelper;
    private readonly IDisposable _subscription;
    private readonly IDisposable _customerSettingsSubscription;
    private readonly ICustomerSettings _customerSettings;
    private readonly IHealthMetricService _healthMetricService;
    private readonly IEventService _eventService;
    private readonly IBusinessMetricService _businessMetricService;
    private bool _shouldShowSyncToBackupMigrationBanner;
    private string _learnMoreLinkString;
}
