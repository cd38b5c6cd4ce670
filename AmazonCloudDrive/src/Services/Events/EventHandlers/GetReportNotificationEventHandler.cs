/*
 * Generates a diagnostics report on a thread-pool task whenever a GetReportEvent arrives, so
 * OnNext returns without waiting; the task is handed to ObserveFaults instead of being awaited.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics.Xray;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.Events.Models;

namespace Amazon.CloudDrive.Services.Events.EventHandlers
{
    public class GetReportNotificationEventHandler : CloudDriveEventHandler<GetReportEvent>
    {
        private readonly IXrayReporter _reporter;

        public GetReportNotificationEventHandler(IXrayReporter xrayReporter)
        {
            _reporter = xrayReporter;
        }

        public override void OnNext(GetReportEvent value)
        {
            Task.Run(() => _reporter.GenerateReport()).ObserveFaults();
        }
    }
}
