/*
 * Forwards System.Diagnostics trace output to the static Serilog logger. Plain Write and WriteLine
 * calls are logged at Debug, and TraceEvent entries carry their source and a level mapped from the
 * event type.
 */
using System.Diagnostics;
using Serilog;
using Serilog.Events;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// Hands what is written to System.Diagnostics.Trace on to the app's log.
    /// </summary>
    public class SerilogTraceListener : TraceListener
    {
        public override void Write(string message)
        {
            // The :l format writes the string without quotes; each Write call is its own log
            // entry, so pieces of one line are not joined together.
            Log.Write(LogEventLevel.Debug, "{TraceMessage:l}", message);
        }

        public override void WriteLine(string message)
        {
            Log.Write(LogEventLevel.Debug, "{TraceMessage:l}", message);
        }

        public override void TraceEvent(TraceEventCache eventCache, string source, TraceEventType eventType, int id, string message)
        {
            Log.Write(ToLevel(eventType), "[{TraceSource}] {TraceMessage:l}", source, message);
        }

        private static LogEventLevel ToLevel(TraceEventType eventType)
        {
            switch (eventType)
            {
                case TraceEventType.Critical:
                    return LogEventLevel.Fatal;
                case TraceEventType.Error:
                    return LogEventLevel.Error;
                case TraceEventType.Warning:
                    return LogEventLevel.Warning;
                case TraceEventType.Information:
                    return LogEventLevel.Information;
                // Verbose and the activity types Start, Stop, Suspend, Resume and Transfer all
                // fall to Debug.
                default:
                    return LogEventLevel.Debug;
            }
        }
    }
}
