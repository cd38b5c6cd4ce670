/*
 * Adds a CrashReportSink for the given path to a Serilog configuration, rejecting a null
 * configuration or path.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.Diagnostics.Spectator;
using Serilog.Configuration;

namespace Serilog
{
    [ExcludeFromCodeCoverage]
    public static class CrashReportExtension
    {
        public static LoggerConfiguration CrashReport(
            this LoggerSinkConfiguration loggerConfiguration,
            string path)
        {
            if (loggerConfiguration == null) throw new ArgumentNullException(nameof(loggerConfiguration));
            if (path == null) throw new ArgumentNullException(nameof(path));
            
            // No level is passed here, so Serilog's default for Sink applies instead of a per-sink
            // minimum.
            return loggerConfiguration.Sink(new CrashReportSink(path));
        }
    }
}
