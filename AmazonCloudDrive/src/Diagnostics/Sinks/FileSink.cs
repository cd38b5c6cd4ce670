using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Serilog.Core;
using Serilog.Events;
using Serilog.Formatting;

namespace Amazon.CloudDrive.Diagnostics.Sinks
{
    /// <summary>
    /// Writes events to one file through Serilog's file sink. A new file starts with the header of
    /// AddHeader; an event that finds the file at its size limit is dropped by the file sink, which
    /// reports it here, and the callback is called so the owner can roll to a new file.
    /// </summary>
    public class FileSink : ILogEventSink, IDisposable, ILoggingFailureListener
    {
        private readonly Serilog.Sinks.File.FileSink _sink;
        private readonly Action? _fileSizeLimitExceededCallBack;

        public FileSink(string path,
            ITextFormatter textFormatter,
            long? fileSizeLimitBytes,
            Encoding? encoding = null,
            Action? fileSizeLimitExceededCallBack = null)
        {
            Path = path ?? throw new ArgumentNullException(nameof(path));
            _fileSizeLimitExceededCallBack = fileSizeLimitExceededCallBack;
            encoding ??= new UTF8Encoding(false);

            var directory = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(directory))
            {
                Directory.CreateDirectory(directory);
            }

            var file = new FileInfo(path);
            if (!file.Exists || file.Length == 0)
            {
                using var writer = new StreamWriter(path, true, encoding);
                AddHeader(writer);
            }

#pragma warning disable CS0618 // the constructor taking lifecycle hooks is internal to Serilog.Sinks.File
            _sink = new Serilog.Sinks.File.FileSink(path, textFormatter, fileSizeLimitBytes, encoding, false);
#pragma warning restore CS0618
            ((ISetLoggingFailureListener)_sink).SetFailureListener(this);
        }

        public string Path { get; }

        /// <summary>
        /// Called once when the file is new or empty, before any event is written.
        /// </summary>
        protected virtual void AddHeader(StreamWriter writer)
        {
        }

        public void Emit(LogEvent logEvent)
        {
            _sink.Emit(logEvent);
        }

        void ILoggingFailureListener.OnLoggingFailed(object sender, LoggingFailureKind kind, string message,
            IReadOnlyCollection<LogEvent>? events, Exception? exception)
        {
            // Serilog's file sink reports an event it dropped at the size limit with no exception.
            if (exception == null)
            {
                _fileSizeLimitExceededCallBack?.Invoke();
            }
            else
            {
                Serilog.Debugging.SelfLog.WriteLine("Failed to write {0}: {1}", Path, exception);
            }
        }

        public void Dispose()
        {
            _sink.Dispose();
        }
    }
}
