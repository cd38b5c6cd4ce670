/*
 * Registers an AmazonLogSink on a Serilog logger configuration. It rejects null required
 * arguments, builds an AmazonTextFormatter from the output template and format provider, and
 * constructs the sink with the uploader, size and retention settings. It then hands the sink to an
 * optional callback and adds it with a minimum level.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Amazon.CloudDrive.Diagnostics.Sinks;
using Amazon.Diagnostics.Spectator.Shared;
using Amazon.Diagnostics.Spectator.Shared.Sinks;
using Serilog.Configuration;

namespace Serilog
{
    [ExcludeFromCodeCoverage]
    public static class AmazonLogExtension
    {
        const string DefaultOutputTemplate = "[{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} {Level}] [{SourceContext}] {Message}{NewLine}{Exception}";
        /// <summary>
        /// 10 * 1024 * 1024 = 10,485,760 bytes, passed to AmazonLogSink as its file size limit
        /// unless the caller supplies another value.
        /// </summary>
        const long DefaultFileSizeLimitBytes = 1024*1024*10; // 10 megabytes
        const int DefaultRetainedFileCountLimit = 10;

        public static LoggerConfiguration AmazonLog(
            this LoggerSinkConfiguration sinkConfiguration,
            LogUploader logUploader,
            string pathFormat,
            Serilog.Events.LogEventLevel restrictedToMinimumLevel = Serilog.Events.LogEventLevel.Verbose,
            string outputTemplate = DefaultOutputTemplate,
            IFormatProvider formatProvider = null,
            long fileSizeLimitBytes = DefaultFileSizeLimitBytes,
            int retainedFileCountLimit = DefaultRetainedFileCountLimit,
            Action<AmazonLogSink> registerSink = null)
        {
            if (sinkConfiguration == null) throw new ArgumentNullException(nameof(sinkConfiguration));
            if (logUploader == null) throw new ArgumentNullException(nameof(logUploader));
            if (pathFormat == null) throw new ArgumentNullException(nameof(pathFormat));
            if (outputTemplate == null) throw new ArgumentNullException(nameof(outputTemplate));
            // A no-op default lets the callback run without a null check. The callback receives
            // the sink before it is added to the configuration, so a caller can keep a reference
            // to it.
            registerSink ??= s => { };

            var formatter = new AmazonTextFormatter(outputTemplate, formatProvider);
            var sink = new AmazonLogSink(
                pathFormat, 
                logUploader,
                formatter,
                fileSizeLimitBytes,
                retainedFileCountLimit,
                null);
            registerSink(sink);    
            
            return sinkConfiguration.Sink(sink, restrictedToMinimumLevel);
        }
    }
}
