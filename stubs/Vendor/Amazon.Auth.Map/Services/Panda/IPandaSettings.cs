// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): where the device-registration service is and how calls to it are retried.
namespace Amazon.Auth.Map.Services.Panda
{
    public interface IPandaSettings
    {
        string BaseUrl { get; }

        int PandaServiceMaxBackOffInSeconds { get; }

        double PandaServiceBackOffFactor { get; }

        int PandaServiceRetries { get; }

        int PandaNetworkTimeoutInSeconds { get; }
    }
}
