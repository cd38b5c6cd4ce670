using System.Net.Http;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Diagnostics
{
    /// <summary>
    /// Simple interface to allow upload of crash dump and xray logs.
    /// </summary>
    public interface ILogUploader
    {
        /// <summary>
        /// Asynchronously uploads a file.
        /// </summary>
        /// <param name="fileToUpload">Path to file to upload.</param>
        /// <returns>Task with upload result.</returns>
        Task<(bool success, HttpRequestMessage commandData, HttpResponseMessage result)> Upload(string fileToUpload);
    }
}
