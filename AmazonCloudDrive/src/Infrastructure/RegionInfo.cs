/*
 * Value type pairing a region pivot with independent flags; being a struct, each assignment copies
 * all fields.
 */
namespace Amazon.CloudDrive.Infrastructure
{
    using static Amazon.CloudDrive.Pivots;

    public struct RegionInfo
    {
        public Region Pivot { get; set; }

        public bool IsEuropeanUnion { get; set; }
        public bool IsNorthAmerica { get; set; }
        public bool IsFERegion { get; set; }
        public bool IsDeprecated { get; set; }
    }
}
