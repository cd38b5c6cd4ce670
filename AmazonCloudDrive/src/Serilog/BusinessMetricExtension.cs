/*
 * Adds a BusinessMetricSink to a Serilog configuration after rejecting null arguments. The sink is
 * built from a path, size and file-count limits, an uploader, a timer and app settings.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Diagnostics.Sinks;
using Serilog.Configuration;
using Serilog.Events;

namespace Serilog
{
    [ExcludeFromCodeCoverage]
    public static class BusinessMetricExtension
    {
        public static LoggerConfiguration BusinessMetrics(
            this LoggerSinkConfiguration loggerConfiguration,
            BusinessMetricUploader businessMetricUploader,
            string path,
            TickTockTimer timer,
            IAppSettings appSettings,
            long fileSizeLimit = 1024 * 1024 * 5, // 5 megabytes
            int retainedFileCountLimit = 5)
        {
            if (loggerConfiguration == null) throw new ArgumentNullException(nameof(loggerConfiguration));
            if (businessMetricUploader == null) throw new ArgumentNullException(nameof(businessMetricUploader));
            if (path == null) throw new ArgumentNullException(nameof(path));
            if (timer == null) throw new ArgumentNullException(nameof(timer));
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
            
            // The level is fixed at Information, so Verbose and Debug events never reach this
            // sink, whatever the logger's own minimum is.
            return loggerConfiguration.Sink(new BusinessMetricSink(path, fileSizeLimit, retainedFileCountLimit, businessMetricUploader, timer, appSettings), LogEventLevel.Information);
        }
    }   
}
