/*
 * Decides whether the outage banner is shown for the signed-in customer. Changes to the outage
 * settings are watched, and a change notification is raised for ShouldShowLseBanner whenever the
 * outage list differs from the previous one. Each read of that property re-evaluates the outage
 * regions against the customer's region and emits either a Shown metric with the matching region
 * pivot or a Hidden metric.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services;
using JetBrains.Annotations;
using Serilog;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.LseBanner;

public class LseBannerViewModel : ReactiveLiteObject
{
    public LseBannerViewModel([NotNull] ICustomerInfo customerInfo, [NotNull] IOutageSettings outageSettings, [NotNull] IHealthMetricService healthMetricService, [NotNull] ILogger logger)
    {
        _customerInfo = customerInfo;
        _outageSettings = outageSettings;
        _healthMetricService = healthMetricService;

        _subscription = _outageSettings
            .Changed
            .Select(settings => settings.Outages)
            .DistinctUntilChanged()
            .Subscribe(_ =>
            {
                RaisePropertyChanged(nameof(ShouldShowLseBanner));
                // Reading ShouldShowLseBanner here re-runs the region check, which emits one more
                // health metric per change.
                logger.Debug($"Outage settings changed. Should show Lse banner: {ShouldShowLseBanner}");
            });
    }
    
    /// <summary>
    /// The subscription is disposed in the finalizer, so it stays alive until the garbage collector
    /// finalizes the view model.
    /// </summary>
    ~LseBannerViewModel()
    {
        _subscription.Dispose();
    }

    /// <summary>
    /// The value is recomputed on every read, so each read also records a Shown or Hidden metric.
    /// </summary>
    public bool ShouldShowLseBanner => ShouldShowBanner();

    public string LseBannerString => Resources.Strings.clouddrive_desktop_outage_banner_text;

    private bool ShouldShowBanner()
    {
        // Null regions are treated as an empty list, which falls through every check and hides the
        // banner.
        var outageRegions = _outageSettings.Outages.Regions ?? Enumerable.ToList(Enumerable.Empty<OutageRegion>());
        var realm = _customerInfo.Region;

        // ALL is checked first, so a list containing both ALL and NA is reported with the ALL
        // pivot. The remaining checks also need the customer's region to match.
        if (outageRegions.Contains(OutageRegion.ALL))
        {
            _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.LseBanner.Shown, Pivots.OutageRegion.ALL);
            return true;
        }

        if (outageRegions.Contains(OutageRegion.NA) && LocalizationHelper.IsNorthAmerica(realm))
        {
            _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.LseBanner.Shown, Pivots.OutageRegion.NA);
            return true;
        }

        if (outageRegions.Contains(OutageRegion.EU) && LocalizationHelper.IsEuropeanUnion(realm))
        {
            _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.LseBanner.Shown, Pivots.OutageRegion.EU);
            return true;
        }

        if (outageRegions.Contains(OutageRegion.FE) && LocalizationHelper.IsFERegion(realm))
        {
            _healthMetricService.AddHealthMetricWithPivot(HealthMetrics.LseBanner.Shown, Pivots.OutageRegion.FE);
            return true;
        }
        
        _healthMetricService.AddHealthMetric(HealthMetrics.LseBanner.Hidden);
        return false;
    }

    private readonly ICustomerInfo _customerInfo;
    private readonly IOutageSettings _outageSettings;
    private readonly IDisposable _subscription;
    private readonly IHealthMetricService _healthMetricService;
}
