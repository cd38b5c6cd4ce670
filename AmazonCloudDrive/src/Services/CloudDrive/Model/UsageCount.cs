/*
 * Holds a byte total and an item count, both as longs.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class UsageCount
    {
        public UsageCount()
        {
        }

        public long bytes { get; set; }
        public long count { get; set; }
    }
}
