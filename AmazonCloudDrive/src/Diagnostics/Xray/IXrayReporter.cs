using System.Threading.Tasks;

namespace Amazon.CloudDrive.Diagnostics.Xray
{
    /// <summary>
    /// Class for generating xray files.
    /// </summary>
    public interface IXrayReporter
    {
        /// <summary>
        /// Gets the version of the xray report.
        /// Useful for SX to determine which version of xray report to consume.
        /// </summary>
        string Version { get; }

        /// <summary>
        /// Generates an xray report with a prescribed name.
        /// </summary>
        Task<bool> GenerateReport();
    }
}
