using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Serilog.Events;
using Serilog.Formatting;

namespace Amazon.CloudDrive.Diagnostics.Sinks
{
    /// <summary>
    /// Writes the events of type T to the file at path. When the file reaches its size limit, or
    /// when the logs are sent for processing, the file is closed and renamed with a timestamp
    /// (AmazonCloudDrive.log -> AmazonCloudDrive.20240101T120000123.log) and a new file is started.
    /// At most retainedFileCountLimit files are kept, the current one included; the oldest closed
    /// files are deleted first.
    /// </summary>
    public abstract class RollingFileSink<T> : IRollingFileSink, IDisposable where T : LogEvent
    {
        private readonly string _path;
        private readonly ITextFormatter _textFormatter;
        private readonly long? _fileSizeLimitBytes;
        private readonly int? _retainedFileCountLimit;
        private readonly Encoding? _encoding;
        private readonly object _syncRoot = new object();
        private FileSink? _currentFile;
        private bool _written;
        private bool _rollRequested;
        private bool _disposed;

        protected RollingFileSink(string path, ITextFormatter textFormatter, long? fileSizeLimitBytes, int? retainedFileCountLimit, Encoding? encoding = null)
        {
            _path = path ?? throw new ArgumentNullException(nameof(path));
            _textFormatter = textFormatter ?? throw new ArgumentNullException(nameof(textFormatter));
            _fileSizeLimitBytes = fileSizeLimitBytes;
            _retainedFileCountLimit = retainedFileCountLimit;
            _encoding = encoding;
        }

        protected virtual FileSink CreateNewFileSink(string path, ITextFormatter textFormatter, long? fileSizeLimitBytes, Encoding? encoding = null, Action? fileSizeLimitExceededCallBack = null)
        {
            return new FileSink(path, textFormatter, fileSizeLimitBytes, encoding, fileSizeLimitExceededCallBack);
        }

        public abstract Task<bool> ProcessFilesAsync(IEnumerable<string> potentialMatches);

        public void Emit(LogEvent logEvent)
        {
            if (logEvent is not T)
            {
                return;
            }

            lock (_syncRoot)
            {
                if (_disposed)
                {
                    return;
                }

                _currentFile ??= CreateNewFileSink(_path, _textFormatter, _fileSizeLimitBytes, _encoding, () => _rollRequested = true);
                _currentFile.Emit(logEvent);
                if (_rollRequested)
                {
                    // The event that found the file full was dropped: write it to the new file.
                    Roll();
                    _currentFile = CreateNewFileSink(_path, _textFormatter, _fileSizeLimitBytes, _encoding, () => _rollRequested = true);
                    _currentFile.Emit(logEvent);
                }

                _written = true;
            }
        }

        /// <summary>
        /// Closes the current file, if anything was written to it, and hands every closed file to
        /// ProcessFilesAsync, oldest first.
        /// </summary>
        public Task<bool> SendLogsForProcessing()
        {
            lock (_syncRoot)
            {
                if (_written)
                {
                    Roll();
                }
            }

            return ProcessFilesAsync(GetClosedFiles());
        }

        /// <summary>
        /// The closed files of this sink, oldest first.
        /// </summary>
        protected IList<string> GetClosedFiles()
        {
            var directory = Path.GetDirectoryName(Path.GetFullPath(_path));
            if (directory == null || !Directory.Exists(directory))
            {
                return new List<string>();
            }

            // Only this sink's own closed files: AmazonCloudDrive.log's must not take in
            // AmazonCloudDrive.error.log or AmazonCloudDrive.business.log beside it.
            var closedName = new Regex("^" + Regex.Escape(Path.GetFileNameWithoutExtension(_path)) + @"\.\d{8}T\d{9}" + Regex.Escape(Path.GetExtension(_path)) + "$");
            return Directory.GetFiles(directory)
                .Where(f => closedName.IsMatch(Path.GetFileName(f)))
                .OrderBy(f => f, StringComparer.Ordinal)
                .ToList();
        }

        private void Roll()
        {
            _currentFile?.Dispose();
            _currentFile = null;
            _rollRequested = false;
            _written = false;

            if (File.Exists(_path))
            {
                var stamp = DateTime.UtcNow.ToString("yyyyMMdd'T'HHmmssfff", CultureInfo.InvariantCulture);
                var closed = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(_path))!,
                    Path.GetFileNameWithoutExtension(_path) + "." + stamp + Path.GetExtension(_path));
                File.Move(_path, closed, true);
            }

            if (_retainedFileCountLimit is int limit)
            {
                var closedFiles = GetClosedFiles();
                foreach (var old in closedFiles.Take(Math.Max(0, closedFiles.Count - (limit - 1))))
                {
                    try
                    {
                        File.Delete(old);
                    }
                    catch (IOException ex)
                    {
                        Serilog.Debugging.SelfLog.WriteLine("Failed to delete {0}: {1}", old, ex);
                    }
                }
            }
        }

        public virtual void Dispose()
        {
            lock (_syncRoot)
            {
                _disposed = true;
                _currentFile?.Dispose();
                _currentFile = null;
            }
        }
    }
}
