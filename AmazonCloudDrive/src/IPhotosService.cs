/*
 * Declares asynchronous photo-service calls for account features, collage narratives built from
 * node ids, and the subscription, each returning a wrapped HTTP response.
 */
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Photos.Model;
using System.Threading.Tasks;

public interface IPhotosService
{
	Task<AmazonHttpResponse<AccountFeaturesResponse>> GetAccountFeatures();
	Task<AmazonHttpResponse<CollageNarrativeResponse>> CreateCollageNarrative(params string[] nodeIds);
	Task<AmazonHttpResponse<GetSubscriptionResponse>> GetSubscription();
}
