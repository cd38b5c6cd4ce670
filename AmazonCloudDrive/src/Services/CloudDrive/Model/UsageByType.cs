/*
 * Pairs billable and total UsageCount figures for one content bucket.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class UsageByType
    {
        public UsageByType()
        {
        }

        public UsageCount billable { get; set; }

        public UsageCount total { get; set; }
    }
}
