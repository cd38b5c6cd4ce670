using Amazon.CloudDrive.Infrastructure;
using Amazon.Weblab.Client;

namespace Amazon.CloudDrive.Diagnostics
{
    /// <summary>
    /// Weblab treatment decides the returned endpoint, so two calls may return different endpoints
    /// if the treatment changes between them.
    /// </summary>
    public interface IRegionalEndpointResolver
    {
        /// <summary>
        /// Determines the sushi endpoint to use based on the current treatment of WeblabKeys.PhotosSushiDefaultRegion weblab.
        /// </summary>
        string GetSushiEndpoint();
    }
}
