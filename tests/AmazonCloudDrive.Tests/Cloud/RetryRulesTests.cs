using System;
using System.Collections.Generic;
using System.Net;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Weblab;
using Amazon.CloudDrive.Services.Weblab.Model;
using AmazonCloudDrive.Tests.Diagnostics;
using Serilog;
using Xunit;

namespace AmazonCloudDrive.Tests.Cloud
{
    // The retry rule of the Retriable* services: throttling and server errors are tried again,
    // client errors come back at once, and a call that keeps failing ends as MAX_RETRIES_EXCEEDED.
    public class RetryRulesTests
    {
        private static (RetriableWeblabService Service, Fake<IWeblabService> Calls) Retrying(params HttpStatusCode[] answers)
        {
            var next = new Queue<HttpStatusCode>(answers);
            var inner = Fake<IWeblabService>.Of(new Dictionary<string, object>
            {
                ["GetWeblabAssignments"] = (Func<object[], object>)(_ => Task.FromResult(new AmazonHttpResponse<GetWeblabAssignmentsResponse>
                {
                    StatusCode = next.Count > 1 ? next.Dequeue() : next.Peek()
                }))
            });
            var settings = Fake<IAppSettings>.Of(new Dictionary<string, object> { ["WeblabMaxRetries"] = 3, ["CloudDriveServiceRetries"] = 3 });
            var network = Fake<INetworkDetector>.Of(new Dictionary<string, object>
            {
                ["IsAvailable"] = true,
                ["WaitUntilNetworkIsAvailable"] = Task.FromResult(new NetworkAvailabilityEventArgs(true))
            });
            var status = Fake<IAppStatus>.Of(new Dictionary<string, object> { ["IsServiceAvailable"] = true, ["Changed"] = Observable.Never<IAppStatus>() });
            return (new RetriableWeblabService(inner, settings, Log.Logger, network, status), Fake<IWeblabService>.Of(inner));
        }

        [Fact]
        public async Task ServerErrorsAreRetriedClientErrorsAreNotAndRetriesEnd()
        {
            var (recovering, recoveringCalls) = Retrying((HttpStatusCode)429, HttpStatusCode.ServiceUnavailable, HttpStatusCode.OK);
            var (refused, refusedCalls) = Retrying(HttpStatusCode.BadRequest);
            var (failing, failingCalls) = Retrying(HttpStatusCode.InternalServerError);

            Assert.Equal(HttpStatusCode.OK, (await recovering.GetWeblabAssignments(new[] { "W" })).StatusCode);
            Assert.Equal(HttpStatusCode.BadRequest, (await refused.GetWeblabAssignments(new[] { "W" })).StatusCode);
            var exceeded = await failing.GetWeblabAssignments(new[] { "W" });

            Assert.Equal((3, 1, 3), (recoveringCalls.Calls.Count, refusedCalls.Calls.Count, failingCalls.Calls.Count));
            Assert.Equal(((HttpStatusCode)700, "MAX_RETRIES_EXCEEDED"), (exceeded.StatusCode, exceeded.ErrorType));
        }
    }
}
