/*
 * Runs the diagnostics jobs through the app's shared container after signing in to the local
 * server, then checks what reached the server. Received reads every file the server stored under a
 * host name, so each test drives one job and inspects those bodies. Markers, tags, triggers and
 * file names carry a fresh GUID, so bodies left by other tests in the same folder do not match.
 * Jobs that finish in the background are polled for about 5 or 10 seconds before the assertions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Settings;
using Amazon.CloudDrive.Services.Feedback;
using Amazon.CloudDrive.Services.Weblab;
using Amazon.CloudDrive.StartupTasks;
using Amazon.CloudDrive.UI.Commands;
using Amazon.Minerva.Api;
using AmazonCloudDrive.Tests.Cloud;
using Serilog;
using Xunit;

namespace AmazonCloudDrive.Tests.Diagnostics
{
    // The diagnostics jobs through the app's own container and logger, against the local server.
    [Collection(AppContainer.Collection)]
    public class DiagnosticsJobTests
    {
        /// <summary>
        /// Host under which the server stores the uploaded logs and crash reports.
        /// </summary>
        private const string LogHost = "det-ta-g7g.example";

        private readonly LocalServerFixture _server;

        public DiagnosticsJobTests(LocalServerFixture server)
        {
            _server = server;
        }

        private string[] Received(string host)
        {
            // Bodies are read from every subfolder of DataDir/received/host. A host that received
            // nothing yields an empty array, not an error.
            var dir = Path.Combine(_server.DataDir, "received", host);
            return Directory.Exists(dir) ? Directory.GetFiles(dir, "*", SearchOption.AllDirectories).Select(File.ReadAllText).ToArray() : new string[0];
        }

        [Fact]
        public async Task SendLogsUploadsTheLogAndTheReportToTheLogEndpoint()
        {
            await AppContainer.SignInAsync(_server);
            var marker = "send-logs-" + Guid.NewGuid().ToString("N");
            // The marker is logged before the send, so the uploaded log must contain it.
            Log.Information("a line for {Marker}", marker);

            // Through the workers' machine, as the start runs them: it knows whether they run.
            var handlers = AppContainer.Resolve<IWorkersStateMachine>();
            // The handlers are started here and stopped in finally, so they do not keep running in
            // the shared container whatever the outcome.
            Assert.True(await handlers.AddAndStart<EventHandlerWorker>());
            try
            {
                await AppContainer.Resolve<SendLogsCommand>().ExecuteAsync();
                // Polls up to 50 times at 100 ms intervals, about 5 seconds, until some body
                // contains "snp.xray".
                for (var i = 0; i < 50 && !Received(LogHost).Any(body => body.Contains("snp.xray")); i++)
                {
                    await Task.Delay(100);
                }
            }
            finally
            {
                await handlers.Stop<EventHandlerWorker>();
            }

            Assert.Contains(Received(LogHost), body => body.StartsWith("MFBS/1.0") && body.Contains(marker));
            Assert.Contains(Received(LogHost), body => body.Contains("snp.xray"));
        }

        [Fact]
        public async Task ManagedAndNativeCrashesAreUploadedAsCrashReportsAtStart()
        {
            await AppContainer.SignInAsync(_server);
            // The installer prefix in the file name is what the later assertion expects to see
            // reported as CrashType Installer.
            var native = Path.Combine(Constants.NativeCrashLogsPath, Constants.InstallerNativeCrashFilePrefix + "-" + Guid.NewGuid().ToString("N") + ".crash");
            Directory.CreateDirectory(Constants.NativeCrashLogsPath);
            File.WriteAllText(native, "Process: installer\nException Type:        EXC_BAD_ACCESS (SIGSEGV)\nThread 3 Crashed\n");
            // This app's crash files carry its display name; another program's stay unsent.
            var own = Path.Combine(Constants.NativeCrashLogsPath, Foundation.NSBundle.MainBundle.ObjectForInfoDictionary("CFBundleDisplayName") + "-" + Guid.NewGuid().ToString("N") + ".crash");
            var foreign = Path.Combine(Constants.NativeCrashLogsPath, "OtherProgram-" + Guid.NewGuid().ToString("N") + ".crash");
            File.WriteAllText(own, "Process: app\nException Type:        EXC_CRASH (SIGABRT)\n");
            File.WriteAllText(foreign, "Process: other\nException Type:        EXC_CRASH (SIGABRT)\n");
            var managed = "managed-" + Guid.NewGuid().ToString("N");
            // The managed crash is written through App with the background kind; a body must later
            // carry "Managed_Background" and the exception message.
            App.WriteCrashLog(HealthMetrics.Crash.Background, new InvalidOperationException(managed), crashSetting: CrashSetting.RestartApp);

            // Awaiting the task is enough: the assertions follow with no polling.
            await AppContainer.Resolve<CrashUploaderTask>().Run(StartupContext.Parse(new string[0]));

            // Both crash files that were sent are deleted. The other program's file stays, and the
            // test removes it itself.
            Assert.False(File.Exists(native) || File.Exists(own));
            Assert.True(File.Exists(foreign));
            File.Delete(foreign);
            Assert.Contains(Received(LogHost), body => body.Contains("LogType: CrashReport") && body.Contains("CrashType: Installer") && body.Contains("EXC_BAD_ACCESS"));
            Assert.Contains(Received(LogHost), body => body.Contains("Managed_Background") && body.Contains(managed));
        }

        [Fact]
        public async Task BusinessMetricLoggedByTheAppReachesSushi()
        {
            await AppContainer.SignInAsync(_server);
            var tag = "tag-" + Guid.NewGuid().ToString("N");
            App.AddBusinessMetric(BusinessMetrics.SessionStart, eventTag: tag);
            AppContainer.Resolve<IBusinessMetricService>().AddBusinessMetric(BusinessMetrics.SessionStart, eventTag: tag + "-service");
            // FileShare.ReadWrite lets the log be opened for copying even while another handle
            // writes to it; the copy is what gets uploaded.
            var copy = Path.GetTempFileName();
            using (var log = new FileStream(Path.Combine(App.Info.LogsPath, "AmazonCloudDrive.business.log"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var output = File.Create(copy))
            {
                log.CopyTo(output);
            }

            // Only the success flag of the three-part result is checked.
            var (success, _, _) = await AppContainer.Resolve<BusinessMetricUploader>().Upload(copy);

            Assert.True(success);
            // Both metrics, through App and through the business metric service, name the signed-in customer.
            var customer = AppContainer.Resolve<ICustomerInfo>().CustomerId;
            // Each received body is JSON with an "events" array. Events whose data EVENT_TAG
            // starts with the tag are kept, which matches both tag and tag + "-service".
            var events = Received("unagi-na.telemetry.example").SelectMany(body => System.Text.Json.JsonDocument.Parse(body).RootElement.GetProperty("events").EnumerateArray())
                .Select(e => e.GetProperty("data")).Where(d => d.TryGetProperty("EVENT_TAG", out var t) && t.GetString().StartsWith(tag)).ToList();
            Assert.Equal(new[] { customer, customer }, events.Select(d => d.GetProperty("CUSTOMER_ID").GetString()));
        }

        [Fact]
        public async Task CampaignFromTheServerIsShownOnItsTrigger()
        {
            await AppContainer.SignInAsync(_server);
            var trigger = "Campaign_" + Guid.NewGuid().ToString("N");
            // The campaign document goes where the server serves files for the settings host,
            // under config/feedback-campaign.config.
            var document = Path.Combine(_server.DataDir, "docs", "settings-cdn.example", "config", "feedback-campaign.config");
            Directory.CreateDirectory(Path.GetDirectoryName(document));
            // The campaign's start and end surround the present, MaxRepeatCount is 1 and no events
            // are ignored before it shows.
            File.WriteAllText(document, "{\"Campaigns\":{\"" + trigger + "\":{\"Id\":\"c1\",\"Name\":\"" + trigger + "\",\"Title\":\"How are we doing?\"," +
                "\"StartDate\":\"2000-01-01T00:00:00Z\",\"EndDate\":\"2100-01-01T00:00:00Z\",\"MaxRepeatCount\":1,\"NumEventsToIgnore\":0,\"DialUpValue\":101}}}");
            var worker = AppContainer.Resolve<FeedbackCampaignSettingsWorker>();
            var settings = AppContainer.Resolve<IFeedbackCampaignSettings>();

            // One start and stop of the worker fetches the document; the settings are then polled
            // for about 5 seconds until the trigger appears.
            await worker.Start();
            await worker.Stop();
            for (var i = 0; i < 50 && !settings.Campaigns.ContainsKey(trigger); i++)
            {
                await Task.Delay(100);
            }
            AppContainer.Resolve<IFeedbackService>().RequestFeedback(trigger);

            Assert.Equal("How are we doing?", settings.Campaigns[trigger].Title);
            // Requesting feedback must write a FeedbackOpened entry to the business log file.
            Assert.Contains("FeedbackOpened", File.ReadAllText(Path.Combine(App.Info.LogsPath, "AmazonCloudDrive.business.log")));
        }

        [Fact]
        public async Task AssignedTreatmentIsTriggeredAndAStartFlagOverridesAnother()
        {
            await AppContainer.SignInAsync(_server);
            var assigned = "WEBLAB_A_" + Guid.NewGuid().ToString("N").ToUpperInvariant();
            var overridden = "WEBLAB_B_" + Guid.NewGuid().ToString("N").ToUpperInvariant();
            Directory.CreateDirectory(Path.Combine(_server.DataDir, "weblab"));
            // The server assigns T2 to both names.
            File.WriteAllText(Path.Combine(_server.DataDir, "weblab", "assignments.json"), "{\"" + assigned + "\":\"T2\",\"" + overridden + "\":\"T2\"}");
            // The start flag forces T1 for the second name only.
            App.BootstrapStartup(StartupContext.Parse(new[] { "--weblab=" + overridden + ":T1" }));
            var weblabs = AppContainer.Resolve<IWeblabManager>();

            var assignment = await weblabs.GetTreatmentAssignmentAndRecordTrigger(assigned);
            var overriding = await weblabs.GetTreatmentAssignment(overridden);

            // The first name keeps the server's T2, and its trigger is sent to the server. For the
            // second, the flag's T1 wins over the server's T2.
            Assert.Equal("T2", assignment.Treatment);
            Assert.Equal("T1", overriding.Treatment);
            Assert.Contains(Received("weblab-us.example"), body => body.Contains(assigned));
        }

        [Fact]
        public async Task SessionPingIsReportedOnTheFirstTick()
        {
            await AppContainer.SignInAsync(_server);
            var database = AppContainer.Resolve<ICloudDriveDatabase>();

            await AppContainer.Resolve<SessionPingTask>().Run(StartupContext.Parse(new string[0]));
            // Polls up to 100 times at 100 ms intervals, about 10 seconds, until the database
            // records a reported ping.
            for (var i = 0; i < 100 && database.LastSessionPingReported == null; i++)
            {
                await Task.Delay(100);
            }

            Assert.NotNull(database.LastSessionPingReported);
        }

        [Fact]
        public async Task HealthMetricReachesTheServerThroughTheMetricsClient()
        {
            await AppContainer.SignInAsync(_server);

            AppContainer.Resolve<IHealthMetricService>().AddHealthMetric(HealthMetrics.Session.Ping, 1, new Dictionary<Enum, object>());
            // The assertion follows ShutdownWithUpload directly, so the metric must have been
            // uploaded by the time that call returns.
            AppContainer.Resolve<IAmazonMinerva>().ShutdownWithUpload(CancellationToken.None);

            Assert.Contains(Received("minerva"), body => body.Contains("\"SessionPing\":1"));
        }
    }
}
