/*
 * Lists the pages, reported as a string-valued metric dimension.
 */
using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;

namespace Amazon.CloudDrive.Services.Authentication;

[Dimension(MetricType.String)]
public enum Page
{
    Login,
    Upsell,
    ThisDay
}
