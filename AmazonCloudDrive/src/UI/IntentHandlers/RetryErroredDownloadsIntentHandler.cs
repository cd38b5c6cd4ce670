/*
 * Forwards a retry-errored-downloads intent to the manual download service, which does the
 * retrying; the handler reads nothing from the intent.
 */
using System;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.ManualDownload;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    public class RetryErroredDownloadsIntentHandler : IntentEventHandler<RetryErroredDownloadsIntent>
    {
        [AllowNull] private readonly IManualDownloadService _service;
    
        public RetryErroredDownloadsIntentHandler([AllowNull] IManualDownloadService service)
        {
            // A null service throws ArgumentNullException when the handler is constructed.
            _service = service ?? throw new ArgumentNullException(nameof(service));;
        }
 

        protected override void Execute(RetryErroredDownloadsIntent value)
        {
            _service.RetryErrored();
        }
    }
}
