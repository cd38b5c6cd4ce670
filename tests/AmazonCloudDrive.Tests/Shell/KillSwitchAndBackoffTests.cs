/*
 * Checks, without the app's container, how KillSettings reads a kill message and a dial-up
 * threshold for one region out of a parsed JSON document, how a service check ends when its HTTP
 * request cannot finish, and which waits ExponentialBackoffStrategy hands out. Each test builds
 * its objects from literals, so no state passes between them.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Newtonsoft.Json.Linq;
using Xunit;
using AmazonCloudDrive.Tests.Diagnostics;

namespace AmazonCloudDrive.Tests.Shell
{
    // The documents of the kill-switch and service-status hosts, as AppKillSwitchWorker and
    // ServiceDetector read them, and the back-off the retrying services wait by.
    public class KillSwitchAndBackoffTests
    {
        private static readonly KillMessageSettings Defaults = new KillMessageSettings { Message = "default message", Information = "default info" };

        [Fact]
        public void RegionalMessageWinsOverTheDocumentAndTheDefaults()
        {
            var document = JObject.Parse(@"{ ""message"": ""down for all"", ""link"": ""https://status.example"",
                ""regions"": { ""DE"": { ""message"": ""down in DE"" } } }");

            // Fields are resolved one by one, region over document over defaults, so a single
            // result mixes all three layers.
            var german = new KillSettings(document, "DE").GetRegionalKillMessageSettings(Defaults);
            Assert.Equal("down in DE", german.Message);
            Assert.Equal("default info", german.Information);
            Assert.Equal("https://status.example", german.Link);

            Assert.Equal("down for all", new KillSettings(document, "US").GetRegionalKillMessageSettings(Defaults).Message);
        }

        [Fact]
        public void ADocumentWithoutDialUpShutsOutEveryDevice()
        {
            // An empty document sets no dialUpValue at all; the assertion needs its threshold to
            // lie above whatever ToDialupValue gives for a serial.
            var everyone = new KillSettings(new JObject(), "US");
            var forty = new KillSettings(JObject.Parse(@"{ ""dialUpValue"": 40, ""regions"": { ""JP"": { ""dialUpValue"": 0 } } }"), "JP");

            // ServiceDetector keeps a device in when its dial-up value is at or above the document's.
            Assert.True("any serial".ToDialupValue() < everyone.DialUpValue);
            // The JP entry's 0 replaces the document's 40, and an unsigned value is never below 0,
            // so every device in that region stays in.
            Assert.Equal(0u, forty.DialUpValue);
        }

        [Fact]
        public async Task AServiceCheckWhoseRequestTimesOutEnds()
        {
            var network = Fake<Amazon.Auth.Map.INetworkDetector>.Of(new Dictionary<string, object> { ["CheckAvailabilityAsync"] = Task.FromResult(true) });
            // A one-tick Timeout makes any request sent through this client time out almost at
            // once.
            var detector = new ServiceDetector(Serilog.Core.Logger.None, Fake<IAppInfo>.Of(), Fake<ILocalization>.Of(),
                new HttpClient { Timeout = TimeSpan.FromTicks(1) }, network);

            var check = detector.CheckAvailability();

            // The delay only bounds the wait: if the check hangs, WhenAny returns the delay task
            // and Assert.Same fails instead of blocking the run.
            Assert.Same(check, await Task.WhenAny(check, Task.Delay(TimeSpan.FromSeconds(30))));
            Assert.False(await check);
        }

        [Fact]
        public void ExponentialBackoffDoublesAfterTheFreeRetriesUpToTheMaximum()
        {
            var strategy = new ExponentialBackoffStrategy(() => 2, () => TimeSpan.FromSeconds(1), () => TimeSpan.FromSeconds(10));

            Assert.Equal(TimeSpan.FromSeconds(1), strategy.GetBackOff(0));
            Assert.Equal(TimeSpan.FromSeconds(1), strategy.GetBackOff(2));
            // The asserted values fit 1 s × 2^(attempt − 2) past the two free retries: attempt 4
            // gives 1 × 2² = 4 s, and attempt 40 would lie far above the cap, so it is held at 10
            // s.
            Assert.Equal(TimeSpan.FromSeconds(4), strategy.GetBackOff(4));
            Assert.Equal(TimeSpan.FromSeconds(10), strategy.GetBackOff(40));
        }
    }
}
