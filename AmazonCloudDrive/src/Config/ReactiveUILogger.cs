/*
 * Forwards Splat log calls to Serilog's static Log, prefixing each message with [ReactiveUI] and
 * mapping Splat's levels to Serilog's. The overloads that take a type log through
 * Log.ForContext(type), so that type becomes the event's SourceContext.
 */
using System;
using System.ComponentModel;
using Serilog;
using Serilog.Events;
using Splat;

namespace Amazon.CloudDrive.Config
{
    /// <summary>
    /// ReactiveUI's and Splat's log messages, written to the app's log.
    /// </summary>
    public class ReactiveUILogger : Splat.ILogger
    {
        /// <summary>
        /// Debug is the lowest level ToLevel produces, so further filtering is left to Serilog's
        /// configured minimum level.
        /// </summary>
        public LogLevel Level => LogLevel.Debug;

        public void Write([Localizable(false)] string message, LogLevel logLevel)
        {
            // The :l format writes the message as plain text rather than as a quoted string.
            Log.Write(ToLevel(logLevel), "[ReactiveUI] {Message:l}", message);
        }

        public void Write(Exception exception, [Localizable(false)] string message, LogLevel logLevel)
        {
            Log.Write(ToLevel(logLevel), exception, "[ReactiveUI] {Message:l}", message);
        }

        public void Write([Localizable(false)] string message, [Localizable(false)] Type type, LogLevel logLevel)
        {
            Log.ForContext(type).Write(ToLevel(logLevel), "[ReactiveUI] {Message:l}", message);
        }

        public void Write(Exception exception, [Localizable(false)] string message, [Localizable(false)] Type type, LogLevel logLevel)
        {
            Log.ForContext(type).Write(ToLevel(logLevel), exception, "[ReactiveUI] {Message:l}", message);
        }

        private static LogEventLevel ToLevel(LogLevel logLevel)
        {
            switch (logLevel)
            {
                case LogLevel.Fatal:
                    return LogEventLevel.Fatal;
                case LogLevel.Error:
                    return LogEventLevel.Error;
                case LogLevel.Warn:
                    return LogEventLevel.Warning;
                case LogLevel.Info:
                    return LogEventLevel.Information;
                // Debug and any level not listed above become Debug.
                default:
                    return LogEventLevel.Debug;
            }
        }
    }
}
