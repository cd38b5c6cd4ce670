/*
 * Account-level calls wrapped in AmazonHttpResponse: endpoints, account setup, account info and
 * quota. Only GetEndpoints accepts a cancellation token, and SetupAccount's response has no typed
 * body.
 */
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.CloudDrive.Model;

namespace Amazon.CloudDrive.Services;

public interface ICloudDriveAccountService
{
    Task<AmazonHttpResponse<GetEndpointsResponse>> GetEndpoints(CancellationToken cancellationToken = default);

    Task<AmazonHttpResponse> SetupAccount();

    Task<AmazonHttpResponse<GetAccountInfoResponse>> GetAccountInfo();

    Task<AmazonHttpResponse<CloudDrive.Model.CloudDriveAccountService.GetQuotaResponse>> GetQuota();
}
