/*
 * Wraps three metadata-endpoint calls: listing a node's children, listing all nodes, and moving a
 * node to a new parent. Each call builds its URL from GetMetadataUrl, creates a request tagged
 * with a HealthMetrics method name for CreateRequest, sends it through Client, and reads the reply
 * into a typed AmazonHttpResponse. The two list calls share BuildListQueryParameters, so paging,
 * filtering and sorting behave alike for both. MoveNode may replace an INVALID_PARENT failure with
 * the result of GetNode for the moved node.
 */
using Amazon.CloudDrive.Services.CloudDrive.Model;
using NullGuard;
using System.Threading.Tasks;
using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    public partial class CloudDriveService : BaseService, ICloudDriveService, IEndpointsService
    {

        /// <summary>
        /// Lists the children of parentNodeId; a null id interpolates as an empty string, giving
        /// the path "nodes//children".
        /// </summary>
        public async Task<AmazonHttpResponse<ListChildrenResponse>> ListChildren([AllowNull] string parentNodeId,
                                                                                 [AllowNull] string filters,
                                                                                 [AllowNull] string startToken,
                                                                                 [AllowNull] string sort,
                                                                                 int? limit,
                                                                                 [AllowNull] string assetMapping,
                                                                                 bool? tempLink)
        {
            var url = await GetMetadataUrl($"nodes/{parentNodeId}/children").ConfigureAwait(false);

            // The query text from BuildListQueryParameters is appended to the path unchanged, with
            // "V2" as its last argument, the same as in ListNodes.
            url = url + BuildListQueryParameters(filters, startToken, sort, limit, assetMapping, tempLink, "V2");

            var request = CreateRequest(HttpMethod.Get, url, new AmazonHttpRequestProperties
            {
                MethodName = HealthMetrics.Request.ListChildren
            });

            var response = await Client.SendAsync(request).ConfigureAwait(false);
            // No status check is made here; whatever TryReadAsAmazonResponseAsync yields, failures
            // included, goes straight to the caller.
            var amazonResponse = await response.TryReadAsAmazonResponseAsync<ListChildrenResponse>().ConfigureAwait(false);

            return amazonResponse;
        }

        /// <summary>
        /// Works like ListChildren, but over the whole "nodes" collection with no parent id in the
        /// path.
        /// </summary>
        public async Task<AmazonHttpResponse<ListNodesResponse>> ListNodes([AllowNull] string filters,
                                                                           [AllowNull] string startToken,
                                                                           [AllowNull] string sort,
                                                                           int? limit,
                                                                           [AllowNull] string assetMapping,
                                                                           bool? tempLink)
        {
            var url = await GetMetadataUrl("nodes").ConfigureAwait(false);

            url = url + BuildListQueryParameters(filters, startToken, sort, limit, assetMapping, tempLink, "V2");

            var request = CreateRequest(HttpMethod.Get, url, new AmazonHttpRequestProperties
            {
                MethodName = HealthMetrics.Request.ListNodes
            });

            var response = await Client.SendAsync(request).ConfigureAwait(false);
            var amazonResponse = await response.TryReadAsAmazonResponseAsync<ListNodesResponse>().ConfigureAwait(false);

            return amazonResponse;
        }

        public async Task<AmazonHttpResponse<Node>> MoveNode([AllowNull] string toParentId, [AllowNull] string fromParentId, [AllowNull] string nodeId,
            CloudDriveConflictResolution conflictResolutionType)
        {
            // The move is a POST to the destination parent's children path, while the source
            // parent and node id travel in the JSON body.
            var url = await GetMetadataUrl($"nodes/{toParentId}/children").ConfigureAwait(false);

            var request = CreateRequest(HttpMethod.Post, url, new AmazonHttpRequestProperties
            {
                MethodName = HealthMetrics.Request.MoveNode
            });

            object content = null;
            // Any conflict resolution other than None sends MoveFileNodeChanges with the
            // resolution's service value, and None sends MoveFolderNodeChanges, which has no
            // conflictResolution field.
            if (conflictResolutionType != CloudDriveConflictResolution.None)
            {
                content = new Model.MoveFileNodeChanges()
                {
                    fromParent = fromParentId,
                    childId = nodeId,
                    conflictResolution = conflictResolutionType.GetServiceValue()
                };
            }
            else
            {
                content = new Model.MoveFolderNodeChanges()
                {
                    fromParent = fromParentId,
                    childId = nodeId
                };
            }

            request.Content = AddJsonObjectContent(content);

            var response = await Client.SendAsync(request).ConfigureAwait(false);
            var responseAmazonResponse = await response.TryReadAsAmazonResponseAsync<Node>().ConfigureAwait(false);

            if (!responseAmazonResponse.IsSuccessStatusCode)
            {
                // If an INVALID_PARENT error's details name toParentId as the parent, the error is
                // dropped and the response from GetNode(nodeId) is returned instead.
                if (responseAmazonResponse.ErrorType == "INVALID_PARENT")
                {
                    var details = JObject.Parse(responseAmazonResponse.ErrorDetails)?.ToObject<InvalidParentErrorDetails>();
                    if (details?.Info.ParentId == toParentId)
                    {
                        var retry = await GetNode(nodeId).ConfigureAwait(false);
                        return retry;
                    }
                }
            }

            // Successes, other error types and INVALID_PARENT errors naming a different parent all
            // come back unchanged.
            return responseAmazonResponse;
        }
    }
}
