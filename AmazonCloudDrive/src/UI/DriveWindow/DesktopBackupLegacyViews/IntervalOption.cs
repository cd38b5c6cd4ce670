/*
 * Lists backup interval choices from Immediate to Never, so their values run from 0 to 9 in
 * declared order. The Predefined attribute attaches two predefined metric dimensions, and every
 * member carries an identical MinervaMetric attribute of type Long, so members differ only in
 * their enum value.
 */
using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;
using Amazon.Minerva.Api;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews
{
    [Predefined(
        Predefined.HmdDefaultUser,
        Predefined.HmdDefaultDevice)]
    public enum IntervalOption
    {
        [MinervaMetric("wreq9suk", "bj6q/2/01330600", MetricType.Long)] Immediate, // Won't happen, but here for completeness
        [MinervaMetric("wreq9suk", "bj6q/2/01330600", MetricType.Long)] FiveMinutes,
        [MinervaMetric("wreq9suk", "bj6q/2/01330600", MetricType.Long)] TenMinutes,
        [MinervaMetric("wreq9suk", "bj6q/2/01330600", MetricType.Long)] ThirtyMinutes,
        [MinervaMetric("wreq9suk", "bj6q/2/01330600", MetricType.Long)] OneHour,
        [MinervaMetric("wreq9suk", "bj6q/2/01330600", MetricType.Long)] ThreeHours,
        [MinervaMetric("wreq9suk", "bj6q/2/01330600", MetricType.Long)] SixHours,
        [MinervaMetric("wreq9suk", "bj6q/2/01330600", MetricType.Long)] OneDay,
        [MinervaMetric("wreq9suk", "bj6q/2/01330600", MetricType.Long)] OneWeek,
        /// <summary>
        /// Never is last, at value 9. Inserting a member above it would renumber everything after
        /// the insertion point.
        /// </summary>
        [MinervaMetric("wreq9suk", "bj6q/2/01330600", MetricType.Long)] Never,
    }
}
