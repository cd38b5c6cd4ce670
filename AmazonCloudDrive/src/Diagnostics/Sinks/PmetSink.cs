using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.Diagnostics.Spectator.Shared;
using Serilog.Debugging;
using Serilog.Events;
using Serilog.Formatting.Display;

namespace Amazon.CloudDrive.Diagnostics.Sinks
{
    /// <summary>
    /// Writes performance metric events to a rolling file whose closed files go to DET in the
    /// KindleLogFormat-1.0 format every SendPmetLogsTimeInSeconds.
    /// </summary>
    public class PmetSink : RollingFileSink<LogEvent>
    {
        private readonly KindleLogFormat10Uploader _pmetUploader;
        private readonly IDisposable _unsubscribeTimer;

        public PmetSink(string path, long fileSizeLimit, int retainedFileCountLimit, KindleLogFormat10Uploader pmetUploader, TickTockTimer timer, IAppSettings appSettings)
            : base(path, new MessageTemplateTextFormatter("{Message:l}{NewLine}"), fileSizeLimit, retainedFileCountLimit)
        {
            _pmetUploader = pmetUploader ?? throw new ArgumentNullException(nameof(pmetUploader));
            _unsubscribeTimer = timer.TickEvery(() => TimeSpan.FromSeconds(appSettings.SendPmetLogsTimeInSeconds), _ => SendLogsForProcessing(), null, DateTimeOffset.Now);
        }

        public override void Dispose()
        {
            base.Dispose();
            _unsubscribeTimer.Dispose();
        }

        /// <summary>
        /// Every file is tried once; a failed one stays for the next round.
        /// </summary>
        public override async Task<bool> ProcessFilesAsync(IEnumerable<string> potentialMatches)
        {
            var success = true;
            foreach (var file in potentialMatches)
            {
                var (uploaded, _, _) = await _pmetUploader.Upload(file).ConfigureAwait(false);
                if (!uploaded)
                {
                    SelfLog.WriteLine("Failed to upload file {0}", file);
                    success = false;
                }
            }

            return success;
        }
    }
}
