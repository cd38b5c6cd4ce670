/*
 * Base class for process diagnostics that read Windows performance counters in the Process
 * category for the current process's instance.
 */
using Serilog.Events;
using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.Diagnostics
{
    [ExcludeFromCodeCoverage]
    public abstract class Diagnostic
    {
        /// <summary>
        /// Counter instances are addressed by this process's name, evaluated once when
        /// the type is first used.
        /// </summary>
        private static readonly string _instanceName = Process.GetCurrentProcess().ProcessName;
        private const string ProcessCategoryName = "Process";


        /// <summary>
        /// If the counter cannot be opened, the error is logged and counted as a CreateCounterError
        /// health metric. The null result is then turned into an InvalidOperationException, so
        /// callers never receive null and still see an exception.
        /// </summary>
        public static PerformanceCounter TryCreateCounter(string counterName)
        {
            if (counterName == null)
            {
                throw new System.ArgumentNullException("counterName", "[NullGuard] counterName is null.");
            }

            PerformanceCounter result;
            try
            {
                result = new PerformanceCounter(ProcessCategoryName, counterName, _instanceName);
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex.Message);
                App.AddHealthMetric(HealthMetrics.Performance.CreateCounterError, 1, level: LogEventLevel.Information);
                result = null;
            }

            return result ?? throw new System.InvalidOperationException("[NullGuard] Return value of method 'System.Diagnostics.PerformanceCounter Amazon.CloudDrive.Services.Diagnostics.Diagnostic::TryCreateCounter(System.String)' is null.");
        }

    }
}
