/*
 * Chooses the telemetry endpoint for the customer's region. GetSushiEndpoint reads the region from
 * the injected localization on each call and maps known country codes to one of three fixed URLs.
 * Anything else falls back to the North America URL with a warning. Each private getter logs at
 * debug level which endpoint was picked.
 */
using System;
using Serilog;

namespace Amazon.CloudDrive.Diagnostics;

public class RegionalEndpointResolver : IRegionalEndpointResolver
{
    private const string NA_ENDPOINT = "https://unagi-na.telemetry.example/1/events/com.example.photos.bi.metrics.desktop.prod";
    private const string EU_ENDPOINT = "https://unagi-eu.telemetry.example/1/events/com.example.photos.bi.metrics.desktop.prod";
    private const string FE_ENDPOINT = "https://unagi-fe.telemetry.example/1/events/com.example.photos.bi.metrics.desktop.prod";

    private readonly ILocalization _localization;
    private readonly ILogger _logger;

    public RegionalEndpointResolver(ILocalization localization, ILogger logger)
    {
        ArgumentNullException.ThrowIfNull(localization);
        ArgumentNullException.ThrowIfNull(logger);

        _localization = localization;
        _logger = logger;
    }

    /// <summary>
    /// Matching ignores case because the code is upper-cased with the invariant culture first, so
    /// "de" and "DE" both give the Europe URL. A null region makes the switch value null, which
    /// lands in default.
    /// </summary>
    public string GetSushiEndpoint()
    {
        var region = _localization.CustomerRegion;

        switch (region?.ToUpperInvariant())
        {
            case "US":
            case "CA":
            case "BR":
                return GetNorthAmericaEndpoint();
            case "UK":
            case "DE":
            case "ES":
            case "FR":
            case "IT":
            // UK and GB are both listed, so either spelling maps to Europe.
            case "GB":
                return GetEuropeEndpoint();
            case "AU":
            case "JP":
                return GetFarEastEndpoint();
            default:
                _logger.Warning("Unknown region {Region}, defaulting to NA endpoint", region);
                return GetDefaultEndpoint();
        }
    }

    private string GetNorthAmericaEndpoint()
    {
        _logger.Debug("Using North America endpoint");
        return NA_ENDPOINT;
    }

    private string GetEuropeEndpoint()
    {
        _logger.Debug("Using Europe endpoint");
        return EU_ENDPOINT;
    }

    private string GetFarEastEndpoint()
    {
        _logger.Debug("Using Far East endpoint");
        return FE_ENDPOINT;
    }

    private string GetDefaultEndpoint()
    {
        _logger.Debug("Using default NA endpoint");
        return NA_ENDPOINT;
    }
}
