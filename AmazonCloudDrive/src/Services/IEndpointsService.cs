/*
 * Fetches endpoints asynchronously as an AmazonHttpResponse of GetEndpointsResponse.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services;

public interface IEndpointsService
{
    Task<AmazonHttpResponse<GetEndpointsResponse>> GetEndpoints();
}
