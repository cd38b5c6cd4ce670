/*
 * Extends the auth library's localization interface with the customer, cloud drive and Amazon
 * regions, the culture, EU membership and a region pivot.
 */
using Amazon.Auth.Map;

namespace Amazon.CloudDrive;

public interface ILocalization : Amazon.Auth.Map.ILocalization
{
    string CustomerRegion { get; }

    string CloudDriveRegion { get; }

    string AmazonRegion { get; }

    string AmazonCulture { get; }

    bool IsEuropeanUnion { get; }

    Pivots.Region RegionPivot { get; }
}
