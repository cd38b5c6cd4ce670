/*
 * Adapts the auth library's logger interface to Serilog and to the app's metric recording. Log
 * text is written at Information, or at Error with the exception attached when one is passed. A
 * counter whose name matches a HealthMetrics.AmazonAuth member is recorded as a health metric.
 * Every counter except UseExistingAccessToken is also recorded as a business metric.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Diagnostics;
using Serilog;

namespace Amazon.CloudDrive.Config
{
    [ExcludeFromCodeCoverage]
    public class AmazonAuthLogger : Amazon.Auth.Map.ILogger
    {
        private readonly Serilog.ILogger _logger;

        public AmazonAuthLogger(Serilog.ILogger logger)
        {
            if (logger == null) {
                throw new ArgumentNullException("logger", "[NullGuard] logger is null.");
            }

            _logger = logger;
        }

        public void WriteLog(string log, Exception ex = null)
        {
            if (log == null) {
                throw new ArgumentNullException("log", "[NullGuard] log is null.");
            }

            if (ex == null)
                _logger.Information(log);
            else
                _logger.Error(ex, log);
        }

        public void WritePmetMetric(string counterName, long counterValue)
        {
            if (counterName == null) {
                throw new ArgumentNullException("counterName", "[NullGuard] counterName is null.");
            }

            // UseExistingAccessToken is logged at Debug instead of Information and is kept out of
            // business metrics.
            var isUseExistingAccessToken = counterName == "UseExistingAccessToken";
            var serilogLevel = isUseExistingAccessToken ? Serilog.Events.LogEventLevel.Debug : Serilog.Events.LogEventLevel.Information;

            // The name is matched against the enum's member names, so a counter with no matching
            // member skips the health metric and can only reach the business metric below.
            if (Enum.TryParse(counterName, out HealthMetrics.AmazonAuth health)) {
                _logger.Debug("Record " + counterName + " metric");
                App.AddHealthMetric(health, counterValue, null, serilogLevel);
            }

            // capture other metrics as business metric
            if (!isUseExistingAccessToken) {
                // A counter that matched a health metric above is recorded here as well, with
                // counterName passed along beside the shared AmazonAuth business metric.
                App.AddBusinessMetric(BusinessMetrics.AmazonAuth, counterValue, counterName, null, null, serilogLevel);
            }
        }
    }
}
