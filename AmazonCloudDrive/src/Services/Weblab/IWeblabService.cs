/*
 * Declares the weblab service calls. Fetching assignments by name and recording triggers both
 * return an AmazonHttpResponse that wraps a GetWeblabAssignmentsResponse.
 */
namespace Amazon.CloudDrive.Services.Weblab
{
    using Amazon.CloudDrive.Services.Weblab.Model;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public interface IWeblabService
    {
        Task<AmazonHttpResponse<GetWeblabAssignmentsResponse>> GetWeblabAssignments(IEnumerable<string> weblabNames);
        Task<AmazonHttpResponse<GetWeblabAssignmentsResponse>> RecordTriggers(IEnumerable<Trigger> triggers);
    }
}
