/*
 * Rolling file sink for business metric events that writes each event as JSON and, on a timer,
 * hands the closed files to the business metric uploader. Upload problems go to Serilog's SelfLog
 * rather than the app logger.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Serilog.Debugging;
using Serilog.Formatting.Json;

namespace Amazon.CloudDrive.Diagnostics.Sinks;

[ExcludeFromCodeCoverage]
public class BusinessMetricSink : RollingFileSink<BusinessMetricEvent> 
{
    private readonly BusinessMetricUploader _businessMetricUploader;
    private readonly IDisposable? _unsubscribeTimer;

    /// <summary>
    /// Each event is one JSON line; the closed files are sent every SendBusinessMetricsTimeInSeconds.
    /// </summary>
    public BusinessMetricSink(string path, long fileSizeLimit, int retainedFileCountLimit, BusinessMetricUploader businessMetricUploader, TickTockTimer timer, IAppSettings appSettings)
        : base(path, new JsonFormatter(), fileSizeLimit, retainedFileCountLimit)
    {
        _businessMetricUploader = businessMetricUploader ?? throw new ArgumentNullException(nameof(businessMetricUploader));
        // The interval is passed as a delegate that reads the setting. The tick handler ignores
        // its argument and calls SendLogsForProcessing. The returned handle is kept so Dispose can
        // stop the ticks.
        _unsubscribeTimer = timer.TickEvery(() => TimeSpan.FromSeconds(appSettings.SendBusinessMetricsTimeInSeconds), _ => SendLogsForProcessing(), null, DateTimeOffset.Now);
    }
    public override void Dispose()
    {
        base.Dispose();
        _unsubscribeTimer?.Dispose();
    }
    /// <summary>
    /// Every file is attempted even after one fails. The result is true only when all uploads
    /// report success without throwing, and it is also true for an empty list.
    /// </summary>
    public override async Task<bool> ProcessFilesAsync(IEnumerable<string> potentialMatches)
    {
        ArgumentNullException.ThrowIfNull(potentialMatches);
        var success = true;
        foreach (var fileToUpload in potentialMatches)
        {
            try
            {
                var (uploadSucess, _, _) = await _businessMetricUploader.Upload(fileToUpload).ConfigureAwait(false);
                if (!uploadSucess)
                {
                    SelfLog.WriteLine("Failed to upload file {0}", fileToUpload);
                    success = false;
                }
            }
            catch (Exception ex)
            {
                SelfLog.WriteLine("Error {0} while uploading file {1}", ex, fileToUpload);
                success = false;
            }
        }
        return success;
    }
}
