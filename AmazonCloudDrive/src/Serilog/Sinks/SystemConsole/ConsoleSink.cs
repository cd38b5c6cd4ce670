/*
 * Writes each Serilog event to standard output as text produced by the injected formatter.
 */
using System;
using System.IO;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;

namespace Serilog.Sinks.SystemConsole
{
    class ConsoleSink : ILogEventSink
    {
        readonly ITextFormatter _textFormatter;

        public ConsoleSink(ITextFormatter textFormatter)
        {
            if (textFormatter == null) throw new ArgumentNullException(nameof(textFormatter));
            _textFormatter = textFormatter;
        }

        public void Emit(LogEvent logEvent)
        {
            if (logEvent == null) throw new ArgumentNullException(nameof(logEvent));

            // The event is formatted fully into a buffer first and then written to the console
            // with a single Write call.
            var content = new StringWriter();
            _textFormatter.Format(logEvent, content);

            System.Console.Out.Write(content);
        }
    }
}
