using System;
using Serilog.Configuration;
using Serilog.Events;
using Serilog.Formatting.Display;
using Serilog.Sinks.SystemConsole;
using Amazon.Diagnostics.Spectator.Shared.Sinks;

namespace Serilog.Sinks.SystemConsole
{
    /// <summary>
    /// Adds the WriteTo.Console() extension method to <see cref="LoggerConfiguration"/>.
    /// </summary>
    public static class ConsoleExtensions
    {
        /// <summary>
        /// Same template as the upload log sink, duplicated here; both must be edited together to
        /// keep the console and file lines in one format.
        /// </summary>
        const string DefaultOutputTemplate = "[{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} {Level}] [{SourceContext}] {Message}{NewLine}{Exception}";

        /// <summary>
        /// Writes log events as text <paramref name="formatProvider"/> to the console.
        /// </summary>
        /// <param name="sinkConfiguration">Logger sink configuration.</param>
        /// <param name="restrictedToMinimumLevel">The minimum log event level required
        /// in order to write an event to the sink.</param>
        /// <param name="outputTemplate">A message template describing the format used to write to the sink.
        /// the default is "[{Timestamp:yyyy-MM-dd HH:mm:ss.fff zzz} {Level}] [{SourceContext}] {Message}{NewLine}{Exception}".</param>
        /// <param name="formatProvider">Supplies culture-specific formatting information, or null.</param>
        /// <returns>Logger configuration, allowing configuration to continue.</returns>
        /// <exception cref="ArgumentNullException">A required parameter is null.</exception>
        public static LoggerConfiguration Console(
            this LoggerSinkConfiguration sinkConfiguration,
            LogEventLevel restrictedToMinimumLevel = LogEventLevel.Verbose,
            string outputTemplate = DefaultOutputTemplate,
            IFormatProvider formatProvider = null)
        {
            if (sinkConfiguration == null) throw new ArgumentNullException(nameof(sinkConfiguration));
            // A null template is rejected here, because the formatter built on the next line
            // depends on it.
            if (outputTemplate == null) throw new ArgumentNullException(nameof(outputTemplate));

            var formatter = new AmazonTextFormatter(outputTemplate, formatProvider);
            // Uses the same formatter type as the upload log sink, so console lines match the file
            // lines for the same template.
            return sinkConfiguration.Sink(new ConsoleSink(formatter), restrictedToMinimumLevel);
        }

    }
}
