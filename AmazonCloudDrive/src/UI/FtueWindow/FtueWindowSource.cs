/*
 * Sources that open the Ftue window, tagged as a string metric dimension.
 */
using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;

namespace Amazon.CloudDrive.UI.FtueWindow
{
    [Dimension(MetricType.String)]
    public enum FtueWindowSource
    {
#pragma warning disable CA1707
        FirstTimeOpened,
        GetStarted,
        Upsell
    }
}
