using System;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    /// <summary>
    /// Retries the errored uploads of the intent's backup schedule; with no schedule, those of the
    /// one-time uploads ("ManualUpload", the upload database's default).
    /// </summary>
    public class RetryErroredUploadsIntentHandler : IntentEventHandler<RetryErroredUploadsIntent>
    {
        [AllowNull] private readonly IManualUploadService _service;

        public RetryErroredUploadsIntentHandler([AllowNull] IManualUploadService service)
        {
            _service = service ?? throw new ArgumentNullException(nameof(service));
        }

        protected override void Execute(RetryErroredUploadsIntent value)
        {
            _service.RetryErrored(value.ScheduleId ?? "ManualUpload");
        }
    }
}
