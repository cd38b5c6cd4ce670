/*
 * Produces one report entry by serializing the workers state machine with the shared report
 * serializer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Newtonsoft.Json.Linq;

namespace Amazon.CloudDrive.Diagnostics.Xray
{
    public sealed class WorkersStateReport : IXrayReport
    {
        private readonly IWorkersStateMachine _workersStateMachine;

        public WorkersStateReport(IWorkersStateMachine workersStateMachine)
        {
            _workersStateMachine = workersStateMachine ?? throw new ArgumentNullException(nameof(workersStateMachine));
        }

        public Task<IEnumerable<JObject>> CreateReportData()
        {
            // Serialization runs synchronously here, so any exception it throws escapes
            // CreateReportData itself rather than a faulted task, which lets the reporter record
            // it as an error entry.
            var report = JObject.FromObject(_workersStateMachine, XrayReporter.DefaultJsonSerializer);

            return Task.FromResult<IEnumerable<JObject>>(report.FromSingle());
        }
    }
}
