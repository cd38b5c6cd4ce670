/*
 * Rolling log sink whose new files get the header-writing file sink and whose collected files are
 * pushed through the injected uploader. ProcessFilesAsync makes one pass over the given paths and
 * a second pass over only the paths that failed. UploadLogs reports both which paths failed and
 * whether any upload worked.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using Serilog.Events;
using Serilog.Formatting;

namespace Amazon.CloudDrive.Diagnostics.Sinks;

[ExcludeFromCodeCoverage]
public class AmazonLogSink : RollingFileSink<LogEvent>, IAmazonLogs
{
    private readonly Amazon.Diagnostics.Spectator.Shared.LogUploader _logUploader;

    public AmazonLogSink(string path, Amazon.Diagnostics.Spectator.Shared.LogUploader logUploader, ITextFormatter textFormatter, long? fileSizeLimitBytes, int? retainedFileCountLimit, Encoding? encoding)
        : base(path, textFormatter, fileSizeLimitBytes, retainedFileCountLimit, encoding)
    {
        _logUploader = logUploader ?? throw new ArgumentNullException(nameof(logUploader));
    }

    /// <summary>
    /// Overrides the factory so each file the rolling sink opens writes the diagnostic header.
    /// </summary>
    protected override FileSink CreateNewFileSink(string path, ITextFormatter textFormatter, long? fileSizeLimitBytes, Encoding? encoding = null, Action? fileSizeLimitExceededCallBack = null)
    {
        return new AmazonLogFileSink(path, textFormatter, fileSizeLimitBytes, encoding, fileSizeLimitExceededCallBack);
    }

    /// <summary>
    /// Returns true if at least one file uploaded in either pass, not only when all did. For
    /// example, three files where one succeeds first time and two fail twice still return true.
    /// Files that fail the retry are not tried again here.
    /// </summary>
    public override async Task<bool> ProcessFilesAsync(IEnumerable<string> potentialMatches)
    {
        ArgumentNullException.ThrowIfNull(potentialMatches);

        (IEnumerable<string> failedUploadFilePaths, bool success) = await UploadLogs(potentialMatches).ConfigureAwait(false);
        if (failedUploadFilePaths.Any())
        {
            (failedUploadFilePaths, bool retrySucceeded) = await UploadLogs(failedUploadFilePaths).ConfigureAwait(false);
            success |= retrySucceeded;
        }

        return success;
    }

    private async Task<(IEnumerable<string> failedUploadFilePaths, bool oneUploadSucceeded)> UploadLogs(IEnumerable<string> filePaths)
    {
        // This is a set, so a path listed twice that fails both times is retried once. A thrown
        // exception and a false result are treated alike.
        var failedUploadFilePaths = new HashSet<string>();
        bool oneUploadSucceeded = false;
        foreach (string fileToUpload in filePaths)
        {
            try
            {
                var (success, _, _) = await _logUploader.Upload(fileToUpload).ConfigureAwait(false);
                if (!success)
                {
                    App.Logger.Warning("Failed to upload file {0}", fileToUpload);
                    failedUploadFilePaths.Add(fileToUpload);
                    continue;
                }
                oneUploadSucceeded = true;
            }
            catch (Exception ex)
            {
                App.Logger.Warning("Error {0} while uploading file {1}", ex, fileToUpload);
                failedUploadFilePaths.Add(fileToUpload);
            }
        }

        return (failedUploadFilePaths, oneUploadSucceeded);
    }
}
