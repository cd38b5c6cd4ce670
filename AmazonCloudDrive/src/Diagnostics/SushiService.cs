/*
 * Sends business metric events as JSON over HTTP POST to the endpoint picked by the regional
 * resolver. SendMetricBatchesAsync splits the events with CreateBatches into arrays bounded by
 * event count and payload size, then starts all batches at once. Each batch goes through
 * SendBatchWithRetryAsync, which calls SendBatchAsync with growing delays between attempts.
 * Processed, sent and failed counters are recorded through wrappers that swallow their own errors.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Serilog.Events;

namespace Amazon.CloudDrive.Diagnostics;

public class SushiService : ISushiService
{
    /// <summary>
    /// These are the batch bounds used by CreateBatches. The size limit is checked against the
    /// UTF-8 length of the whole serialized envelope, not the events alone.
    /// </summary>
    private const int MaxEventsPerBatch = 500;
    private const long MaxPayloadSizeBytes = 943718; // ~0.9 MB
    private const int InitialBackoffDelayMs = 1000;
    private readonly IRegionalEndpointResolver _endpointResolver;
    private readonly HttpClient _httpClient;
    private readonly Amazon.CloudDrive.Helpers.IDelayProvider _delayProvider;
    private readonly Amazon.CloudDrive.Services.IHealthMetricService? _healthMetricService;
    private readonly IAppSettings _appSettings;

    public SushiService(IRegionalEndpointResolver endpointResolver, HttpClient httpClient, IAppSettings appSettings, Amazon.CloudDrive.Services.IHealthMetricService healthMetricService, Amazon.CloudDrive.Helpers.IDelayProvider? delayProvider = null)
    {
        ArgumentNullException.ThrowIfNull(endpointResolver);
        ArgumentNullException.ThrowIfNull(httpClient);
        ArgumentNullException.ThrowIfNull(appSettings);
        ArgumentNullException.ThrowIfNull(healthMetricService);

        _appSettings = appSettings;
        _endpointResolver = endpointResolver;
        _httpClient = httpClient;
        _healthMetricService = healthMetricService;
        _delayProvider = delayProvider ?? new Amazon.CloudDrive.Helpers.DelayProvider();
    }

    /// <summary>
    /// Any exception from the health service is logged at debug level and swallowed, so recording a
    /// counter never interrupts sending.
    /// </summary>
    private void RecordHealthMetricSafely(HealthMetrics.Sushi metric, long value = 1)
    {
        try
        {
            _healthMetricService?.AddHealthMetric(metric, value, null, LogEventLevel.Information);
        }
        catch (System.Exception ex)
        {
            App.Logger.Debug(ex, "Failed to record health metric {Metric}", metric);
        }
    }

    private void RecordHealthMetricWithPivotSafely(HealthMetrics.Sushi metric, Pivots.SushiError pivot)
    {
        try
        {
            _healthMetricService?.AddHealthMetricWithPivot(metric, pivot, 1, null, LogEventLevel.Information);
        }
        catch (System.Exception ex)
        {
            App.Logger.Debug(ex, "Failed to record health metric {Metric}", metric);
        }
    }

    /// <summary>
    /// Sends metrics to the Sushi endpoint in adaptive batches of up to 500 events per batch with a per-batch
    /// payload limit of 943 KB. Retries each batch independently, continuing even if individual batches fail after retries.
    /// </summary>
    /// <param name="metrics">The metric events to send.</param>
    /// <returns>A task that represents the asynchronous operation, containing a tuple with success status, events processed count, and events sent count.</returns>
    public async Task<(bool success, int eventsProcessed, int eventsSent)> SendMetricBatchesAsync(IEnumerable<BusinessMetricEvent> metrics)
    {
        ArgumentNullException.ThrowIfNull(metrics);

        var metricsList = metrics.ToList();
        var eventsProcessed = metricsList.Count;

        // The processed counter is recorded before the empty check, so an empty input still
        // records a count of zero.
        RecordHealthMetricSafely(HealthMetrics.Sushi.SushiProcessed, eventsProcessed);

        if (eventsProcessed == 0)
            return (true, 0, 0);

        try
        {
            var jsonBatches = CreateBatches(metricsList);
            var totalEventsSent = await SendBatchesInParallelAsync(jsonBatches);

            RecordHealthMetricSafely(HealthMetrics.Sushi.SushiSent, totalEventsSent);

            // Success means every event was sent. For example, 1000 events split into two batches,
            // where the one holding 400 events fails after retries, gives (false, 1000, 600).
            var overallSuccess = totalEventsSent == eventsProcessed;
            return (overallSuccess, eventsProcessed, totalEventsSent);
        }
        catch (System.Exception ex)
        {
            RecordHealthMetricWithPivotSafely(HealthMetrics.Sushi.SushiFailed, Pivots.SushiError.Unknown);
            App.Logger.Error(ex, "Error sending metrics to Sushi");
            return (false, eventsProcessed, 0);
        }
    }

    /// <summary>
    /// Builds batches greedily. Each event's fields become a "data" object appended to the current
    /// array, and the envelope around that array is serialized after every append to measure its
    /// exact size. When a bound is crossed, the just-added event is taken back out to start the
    /// next batch, unless it is alone. A lone event goes out as its own batch even if oversized.
    /// Null field values become JSON null.
    /// </summary>
    private List<JArray> CreateBatches(List<BusinessMetricEvent> metrics)
    {
        var batches = new List<JArray>();
        if (metrics.Count == 0)
            return batches;

        var currentBatch = new JArray();
        var envelope = new JObject { ["events"] = currentBatch };

        foreach (var metric in metrics)
        {
            var data = new JObject();
            foreach (var field in metric.Fields)
            {
                data[field.Key.ToString()] = field.Value == null ? JValue.CreateNull() : JToken.FromObject(field.Value);
            }

            var newEvent = new JObject { ["data"] = data };
            currentBatch.Add(newEvent);

            var jsonString = envelope.ToString(Formatting.None);
            var byteCount = System.Text.Encoding.UTF8.GetByteCount(jsonString);

            bool exceedsLimits = currentBatch.Count >= MaxEventsPerBatch ||
                                byteCount > MaxPayloadSizeBytes;

            if (!exceedsLimits) continue;

            if (currentBatch.Count == 1)
            {
                // Single event exceeds limits, but we must send it anyway
                batches.Add(currentBatch);
                currentBatch = new JArray();
                envelope = new JObject { ["events"] = currentBatch };
            }
            else
            {
                // Remove event that exceeded batches and this event remains for next batch creation.
                currentBatch.Remove(currentBatch.Last!);
                batches.Add(currentBatch);
                currentBatch = new JArray();
                envelope = new JObject { ["events"] = currentBatch };
                // The moved event is not size-checked on its own here. If it alone is over the
                // limit, the next append trips the check and the else branch ships it by itself,
                // or the final flush does.
                currentBatch.Add(newEvent);
            }
        }

        if (currentBatch.Count > 0)
            batches.Add(currentBatch);

        return batches;
    }

    /// <summary>
    /// All batches run concurrently and are awaited with Task.WhenAll. The total counts events only
    /// from batches that finally succeeded.
    /// </summary>
    private async Task<int> SendBatchesInParallelAsync(List<JArray> jsonBatches)
    {
        if (jsonBatches.Count == 0)
            return 0;

        var tasks = jsonBatches.Select(async batch =>
        {
            var success = await SendBatchWithRetryAsync(batch, _appSettings.SushiMaxRetryAttempts);
            return (success, eventCount: batch.Count);
        });

        var results = await Task.WhenAll(tasks);
        return results.Where(r => r.success).Sum(r => r.eventCount);
    }

    /// <summary>
    /// Attempt 1 goes out at once, and attempt n after that waits 1000 × 2^(n−2) ms, so with three
    /// attempts the waits are 1000 and 2000 ms. A false result and a thrown exception both move on
    /// to the next attempt. With maxRetryAttempts of zero or less, the loop never runs and the
    /// batch fails straight away.
    /// </summary>
    private async Task<bool> SendBatchWithRetryAsync(JArray eventBatch, int maxRetryAttempts = 3)
    {
        int attempt = 1;
        while (attempt <= maxRetryAttempts)
        {
            try
            {
                if (attempt > 1)
                {
                    // Additional retries: 1000ms, 2000ms, 4000ms, etc.
                    var delayMs = InitialBackoffDelayMs * (1 << (attempt - 2));
                    App.Logger.Debug("Retrying Sushi batch, attempt {Attempt}/{MaxAttempts}, delay: {DelayMs}ms",
                        attempt, maxRetryAttempts, delayMs);

                    await _delayProvider.DelayAsync(delayMs);
                }

                var success = await SendBatchAsync(eventBatch);
                if (success)
                {
                    return true;
                }

                App.Logger.Warning("Sushi batch failed on attempt {Attempt}/{MaxAttempts}", attempt, maxRetryAttempts);
            }
            catch (System.Exception)
            {
                // A throw on the final attempt returns here, so the LastRetry metric is recorded
                // once and not again below.
                if (attempt == maxRetryAttempts)
                {
                    RecordHealthMetricWithPivotSafely(HealthMetrics.Sushi.SushiFailed, Pivots.SushiError.LastRetry);
                    return false;
                }
            }

            attempt++;
        }

        RecordHealthMetricWithPivotSafely(HealthMetrics.Sushi.SushiFailed, Pivots.SushiError.LastRetry);
        App.Logger.Error("Sushi batch failed after {MaxAttempts} attempts", maxRetryAttempts);
        return false;
    }

    /// <summary>
    /// Wraps the batch in the same envelope shape used for sizing and posts it. Each failure kind
    /// maps to its own pivot: a non-success status to Service, HttpRequestException to Network,
    /// JsonException to Serialization, and anything else to Unknown. It returns false instead of
    /// throwing.
    /// </summary>
    private async Task<bool> SendBatchAsync(JArray eventBatch)
    {
        try
        {
            var envelope = new JObject
            {
                ["events"] = eventBatch
            };

            var jsonPayload = envelope.ToString(Formatting.None);

            var endpoint = _endpointResolver.GetSushiEndpoint();

            var request = new HttpRequestMessage(HttpMethod.Post, endpoint)
            {
                Content = new StringContent(jsonPayload, System.Text.Encoding.UTF8, "application/json")
            };

            var response = await _httpClient.SendAsync(request);

            if (response.IsSuccessStatusCode)
                return true;

            RecordHealthMetricWithPivotSafely(HealthMetrics.Sushi.SushiFailed, Pivots.SushiError.Service);
            App.Logger.Error("HTTP error sending batch to Sushi. Status code: {StatusCode}", response.StatusCode);
            return false;
        }
        catch (HttpRequestException ex)
        {
            RecordHealthMetricWithPivotSafely(HealthMetrics.Sushi.SushiFailed, Pivots.SushiError.Network);
            App.Logger.Error(ex, "Network error sending batch to Sushi endpoint");
            return false;
        }
        catch (JsonException ex)
        {
            RecordHealthMetricWithPivotSafely(HealthMetrics.Sushi.SushiFailed, Pivots.SushiError.Serialization);
            App.Logger.Error(ex, "Serialization error preparing Sushi payload");
            return false;
        }
        catch (System.Exception ex)
        {
            RecordHealthMetricWithPivotSafely(HealthMetrics.Sushi.SushiFailed, Pivots.SushiError.Unknown);
            App.Logger.Error(ex, "Unexpected error sending batch to Sushi");
            return false;
        }
    }
}
