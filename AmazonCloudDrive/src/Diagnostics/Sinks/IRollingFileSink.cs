using System.Collections.Generic;
using System.Threading.Tasks;
using Serilog.Core;

namespace Amazon.CloudDrive.Diagnostics.Sinks
{
    /// <summary>
    /// Represents a Serilog rolling file sink that allows a file to be processed before
    /// being rolled over to a new file.
    /// </summary>
    internal interface IRollingFileSink : ILogEventSink
    {
        /// <summary>
        /// Processes closed log files.
        /// </summary>
        /// <param name="files">List of file paths to process.</param>
        Task<bool> ProcessFilesAsync(IEnumerable<string> files);
    }
}
