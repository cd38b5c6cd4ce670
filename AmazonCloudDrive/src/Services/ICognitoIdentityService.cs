/*
 * Two async Cognito identity calls, GetId and GetCredentialsForIdentity, each with its own request
 * and response model.
 */
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.Cognito.Models;

namespace Amazon.CloudDrive.Services;

public interface ICognitoIdentityService
{
    Task<GetIdResponse> GetIdAsync(GetIdRequest request);

    Task<GetCredentialsForIdentityResponse> GetCredentialsForIdentityAsync(
        GetCredentialsForIdentityRequest request);
}
