/*
 * A Serilog text formatter that writes each event by walking a parsed output template token by
 * token. GetOutputProperties merges the event's properties with Message, Timestamp, NewLine and
 * Exception. Format then renders text tokens as they are, replaces Level with a short label, and
 * wraps string scalars in LiteralStringValue so they print without the quotes that ScalarValue
 * puts around strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using JetBrains.Annotations;
using Serilog.Events;
using Serilog.Formatting;
using Serilog.Formatting.Display;
using Serilog.Parsing;

namespace Amazon.Diagnostics.Spectator.Shared.Sinks
{
    public class AmazonTextFormatter : ITextFormatter
    {
        /// <summary>
        /// Info and Warn get a leading space so they match the five characters of Debug, Error and
        /// Fatal; Verbose is longer. The Level token bypasses any format or alignment given in the
        /// template.
        /// </summary>
        private static readonly IDictionary<LogEventLevel, string> Levels = new Dictionary<LogEventLevel, string>
        {
            { LogEventLevel.Verbose, "Verbose" },
            { LogEventLevel.Debug, "Debug" },
            { LogEventLevel.Information, " Info" },
            { LogEventLevel.Warning, " Warn" },
            { LogEventLevel.Error, "Error" },
            { LogEventLevel.Fatal, "Fatal" }
        };

        private readonly IFormatProvider? _formatProvider;
        private readonly MessageTemplate _outputTemplate;

        /// <exception cref="ArgumentNullException">Thrown when <paramref name="outputTemplate"/> is null.</exception>
        public AmazonTextFormatter(string outputTemplate, [CanBeNull] IFormatProvider? formatProvider)
        {
            if (outputTemplate is null)
            {
                throw new ArgumentNullException(nameof(outputTemplate));
            }

            // The template is parsed once here and reused for every event.
            _outputTemplate = new MessageTemplateParser().Parse(outputTemplate);
            _formatProvider = formatProvider;
        }

        public void Format(LogEvent logEvent, TextWriter output)
        {
            if (logEvent is null)
            {
                throw new ArgumentNullException(nameof(logEvent));
            }

            if (output is null)
            {
                throw new ArgumentNullException(nameof(output));
            }

            var obp = GetOutputProperties(logEvent);

            foreach (var token in _outputTemplate.Tokens)
            {
                if (token is PropertyToken pt)
                {
                    if (pt.PropertyName == "Level")
                    {
                        output.Write(Levels[logEvent.Level]);
                        continue;
                    }

                    // A property the event lacks writes nothing, not even the padding from the
                    // token's alignment.
                    if (!obp.TryGetValue(pt.PropertyName, out var value))
                    {
                        continue;
                    }

                    // For a string SourceContext of App.Sync this prints App.Sync instead of
                    // "App.Sync"; the one-entry dictionary lets the token's own format and
                    // alignment still apply. Message, NewLine and Exception are already
                    // LiteralStringValue, so they take the else branch.
                    if (value is ScalarValue sv && sv.Value is string s)
                    {
                        var val = new Dictionary<string, LogEventPropertyValue>
                        {
                            { pt.PropertyName, new LiteralStringValue(s) }
                        };
                        token.Render(val, output, _formatProvider);
                    }
                    else
                    {
                        token.Render(obp, output, _formatProvider);
                    }

                    continue;
                }

                token.Render(obp, output, _formatProvider);
            }
        }

        /// <summary>
        /// The event's properties plus the output-only ones (Message, Timestamp, NewLine,
        /// Exception), as Serilog's OutputProperties.GetOutputProperties gave them before Serilog 3.
        /// </summary>
        private IReadOnlyDictionary<string, LogEventPropertyValue> GetOutputProperties(LogEvent logEvent)
        {
            // The output entries are assigned after the copy, so they overwrite any event property
            // of the same name. Exception renders empty when there is none, otherwise as its text
            // plus a newline, so a trailing {Exception} adds a line only when one occurred.
            var properties = new Dictionary<string, LogEventPropertyValue>(logEvent.Properties)
            {
                [OutputProperties.MessagePropertyName] = new LiteralStringValue(logEvent.RenderMessage(_formatProvider)),
                [OutputProperties.TimestampPropertyName] = new ScalarValue(logEvent.Timestamp),
                [OutputProperties.NewLinePropertyName] = new LiteralStringValue(Environment.NewLine),
                [OutputProperties.ExceptionPropertyName] = new LiteralStringValue(logEvent.Exception == null ? "" : logEvent.Exception + Environment.NewLine),
            };
            return properties;
        }
    }

    /// <summary>
    /// A string value that renders raw: format u gives upper case, w gives lower case, and any
    /// other format is ignored. Equality and the hash code follow the wrapped string, and null is
    /// rejected.
    /// </summary>
    internal class LiteralStringValue : LogEventPropertyValue
    {
        private readonly string _value;

        public LiteralStringValue(string value)
        {
            _value = value ?? throw new ArgumentNullException(nameof(value));
        }

        public override void Render(TextWriter output, string? format = null, IFormatProvider? formatProvider = null)
        {
            if (output is null)
            {
                throw new ArgumentNullException(nameof(output));
            }

            output.Write(format switch
            {
                "u" => _value.ToUpperInvariant(),
                "w" => _value.ToLowerInvariant(),
                _ => _value
            });
        }

        public override bool Equals(object? obj)
        {
            return obj is LiteralStringValue lsv && Equals(_value, lsv._value);
        }

        public override int GetHashCode()
        {
            return _value.GetHashCode();
        }
    }
}
