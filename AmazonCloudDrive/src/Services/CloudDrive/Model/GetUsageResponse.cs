/*
 * Holds a usage reply in four UsageByType buckets, doc, photo, video and other, each with billable
 * and total counts, plus the calculation time.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class GetUsageResponse
    {
        public GetUsageResponse()
        {
        }

        public UsageByType doc { get; set; }
        public System.DateTimeOffset lastCalculated { get; set; }
        public UsageByType other { get; set; }
        public UsageByType photo { get; set; }
        public UsageByType video { get; set; }
    }
}
