using System;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services;

namespace Amazon.CloudDrive.StartupTasks
{
    /// <summary>
    /// Checks, once signed in, that the customer's cloud endpoints can be had; a failure is logged
    /// and counted, and the later steps retry through the endpoints provider.
    /// </summary>
    public class CustomerEndpointsReachabilityTestTask : StartupTask
    {
        private readonly IEndpointsProvider _endpointsProvider;

        public CustomerEndpointsReachabilityTestTask(IEndpointsProvider endpointsProvider)
        {
            _endpointsProvider = endpointsProvider ?? throw new ArgumentNullException(nameof(endpointsProvider));
        }

        protected override async Task InternalRun(StartupContext args)
        {
            var response = await _endpointsProvider.GetCachedEndpoints().ConfigureAwait(false);
            if (response == null || !response.IsSuccessStatusCode)
            {
                App.Logger.Error("Customer endpoints are not reachable: {StatusCode}", response?.StatusCode);
                App.AddHealthMetric(HealthMetrics.Fatal.CannotRetreiveGetEndpoints);
                return;
            }

            App.Logger.Information("Customer endpoints reachable: {MetadataUrl}", response.Data?.metadataUrl);
        }
    }
}
