/*
 * Holds a quota reply: lists of benefits, grants and plan names, the quota and available amounts
 * as longs, and lastCalculated kept as an unparsed string.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class GetQuotaResponse
    {
        public GetQuotaResponse()
        {
        }

        public List<Benefit> benefits { get; set; }
        public List<Grant> grants { get; set; }
        public List<string> plans { get; set; }
        public long quota { get; set; }
        public long available { get; set; }
        public string lastCalculated { get; set; }
    }
}
