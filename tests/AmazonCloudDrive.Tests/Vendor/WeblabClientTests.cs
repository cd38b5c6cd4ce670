/*
 * Builds an experiment client for each test, each with a new working directory, and reads
 * treatments for three experiment ids. The constructor writes the server's assignments file before
 * every test. That gives DESKTOP_ASSIGNED and DESKTOP_OVERRIDDEN the server treatment T2, and
 * leaves any other id, such as DESKTOP_UNKNOWN, with no assignment.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Amazon.Weblab.Client;
using Xunit;

namespace AmazonCloudDrive.Tests.Vendor
{
    // Experiments (part 002): treatments through the client's real native-call path, answered by
    // local overrides first, then by the local server's assignments, else control.
    [Collection(LocalServerFixture.Collection)]
    public class WeblabClientTests
    {
        public WeblabClientTests(LocalServerFixture server)
        {
            Directory.CreateDirectory(Path.Combine(server.DataDir, "weblab"));
            File.WriteAllText(Path.Combine(server.DataDir, "weblab", "assignments.json"), "{\"DESKTOP_ASSIGNED\": \"T2\", \"DESKTOP_OVERRIDDEN\": \"T2\"}");
        }

        private static Task<IWeblabNativeClient> BuildAsync() => WeblabClientBuilder.Create()
            .WithDomain(AmazonWeblabDomain.Prod)
            .WithAppId("com.example.desktop")
            .WithAppVersion("1.0")
            .WithWorkingDirectory(Path.Combine(Path.GetTempPath(), "weblab-" + Guid.NewGuid().ToString("N")))
            .BuildAsync();

        /// <summary>
        /// Only ExperimentId changes between calls; the other request fields are fixed, so the
        /// result depends only on overrides and assignments.
        /// </summary>
        private static int Treatment(IWeblabNativeClient client, string experiment) => client.GetTreatment(new WeblabTreatmentRequest
        {
            ObfuscatedMarketplaceId = "MARKETPLACE",
            ExperimentId = experiment,
            CustomerId = "customer",
            SessionId = "session",
        }).Treatment;

        [Fact]
        public async Task TreatmentComesFromOverrideElseServerElseControl()
        {
            using var client = await BuildAsync();
            client.SetLocalOverride("DESKTOP_OVERRIDDEN", (int)WeblabTreatment.T1);

            // The local override T1 wins over the server's T2 for the same id.
            Assert.Equal((int)WeblabTreatment.T1, Treatment(client, "DESKTOP_OVERRIDDEN"));
            Assert.Equal((int)WeblabTreatment.T2, Treatment(client, "DESKTOP_ASSIGNED"));
            // An id with no override and no assignment falls back to Control.
            Assert.Equal((int)WeblabTreatment.Control, Treatment(client, "DESKTOP_UNKNOWN"));
        }

        [Fact]
        public async Task RemovedOverrideFallsBackAndRemovingTwiceFails()
        {
            using var client = await BuildAsync();
            client.SetLocalOverride("DESKTOP_OVERRIDDEN", (int)WeblabTreatment.T1);
            client.RemoveLocalOverride("DESKTOP_OVERRIDDEN");

            Assert.False(client.HasLocalOverride("DESKTOP_OVERRIDDEN"));
            // With the override removed, the server's T2 assignment is the answer again.
            Assert.Equal((int)WeblabTreatment.T2, Treatment(client, "DESKTOP_OVERRIDDEN"));
            // Removing an override that no longer exists throws instead of being ignored.
            Assert.Throws<WeblabOverrideException>(() => client.RemoveLocalOverride("DESKTOP_OVERRIDDEN"));
            // FlushAsync is awaited while the client is still open, before the using declaration
            // disposes it.
            await client.FlushAsync();
        }
    }
}
