/*
 * Adds a PmetSink to a Serilog configuration after rejecting null arguments. The sink is built
 * from a KindleLogFormat10Uploader, a path, size and file-count limits, a timer and app settings.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Diagnostics.Sinks;
using Amazon.Diagnostics.Spectator.Shared;
using Serilog.Configuration;
using Serilog.Events;

namespace Serilog
{
    [ExcludeFromCodeCoverage]
    public static class PmetExtension
    {
        public static LoggerConfiguration Pmet(
            this LoggerSinkConfiguration loggerConfiguration,
            KindleLogFormat10Uploader pmetUploader,
            string path,
            TickTockTimer timer,
            IAppSettings appSettings,
            long fileSizeLimit = 1024 * 1024 * 5, // 5 megabytes
            int retainedFileCountLimit = 5)
        {
            if (loggerConfiguration == null) throw new ArgumentNullException(nameof(loggerConfiguration));
            if (pmetUploader == null) throw new ArgumentNullException(nameof(pmetUploader));
            if (path == null) throw new ArgumentNullException(nameof(path));
            if (timer == null) throw new ArgumentNullException(nameof(timer));
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));

            // Fixed at Information, so Verbose and Debug events are dropped before reaching this
            // sink, whatever level the logger allows.
            return loggerConfiguration.Sink(
                new PmetSink(path, fileSizeLimit, retainedFileCountLimit, pmetUploader, timer, appSettings),
                LogEventLevel.Information);
        }
    }
}
