/*
 * Supplies endpoints asynchronously through GetCachedEndpoints, wrapped in an AmazonHttpResponse.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services;

public interface IEndpointsProvider
{
    Task<AmazonHttpResponse<GetEndpointsResponse>> GetCachedEndpoints();
}
