/*
 * Builds WeblabEndpointsBuilder over a Fake ILocalization whose CloudDriveRegion and
 * IsEuropeanUnion come from the table, and returns the endpoint it chooses.
 */
using System.Collections.Generic;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Services.Weblab;
using Xunit;

namespace AmazonCloudDrive.Tests.Diagnostics
{
    // The experiment service host: the European one for any EU customer, else by region.
    public class WeblabRulesTests
    {
        private static string Endpoint(string region, bool europeanUnion) => new WeblabEndpointsBuilder(Fake<ILocalization>.Of(new Dictionary<string, object>
        {
            ["CloudDriveRegion"] = region,
            ["IsEuropeanUnion"] = europeanUnion,
        })).GetWeblabEndpoint();

        [Fact]
        public void EuropeanCustomersUseTheEuropeanHostWhateverTheirRegion()
        {
            // The JP region still gives the EU host when IsEuropeanUnion is true.
            Assert.Equal("https://weblab-eu.example/", Endpoint("JP", true));
            Assert.Equal("https://weblab-jp.example/", Endpoint("JP", false));
            Assert.Equal("https://weblab-us.example/", Endpoint("US", false));
        }
    }
}
