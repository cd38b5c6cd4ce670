/*
 * Checks the interval mapping both ways: each timed option writes a fixed expression and its
 * increment reads back as the same option, daily and weekly options carry the chosen time and
 * weekday, Never and Immediate give their named constant expressions, and increments that match no
 * option read back as Immediate.
 */
using System;
using Amazon.CloudDrive;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Xunit;

namespace AmazonCloudDrive.Tests.UIDrive
{
    // The interval a backup item's menu sets is stored as an expression and read back as the same option.
    public class BackupIntervalRulesTests
    {
        /// <summary>
        /// The last column picks the reader: minute options go back through the minutely mapping
        /// and the three-hour option through the hourly one; the time and weekday passed in leave
        /// these expressions unchanged.
        /// </summary>
        [Theory]
        [InlineData(IntervalOption.FiveMinutes, "* 0/5 * * * * *", 5, true)]
        [InlineData(IntervalOption.ThirtyMinutes, "* 0/30 * * * * *", 30, true)]
        [InlineData(IntervalOption.ThreeHours, "* * 0/3 * * * *", 3, false)]
        public void TimedOptionsStoreTheirIncrementAndReadBackTheSameOption(IntervalOption option, string stored, int increment, bool minutes)
        {
            Assert.Equal(stored, option.ToIntervalExpression(DateTimeOffset.Now, DayOfWeek.Monday).ToString());
            Assert.Equal(option, minutes ? increment.MinutelyIncrementValueToIntervalOption() : increment.HourlyIncrementValueToIntervalOption());
        }

        [Fact]
        public void DailyAndWeeklyRunAtTheChosenTimeAndNeverIsAHundredYearsAway()
        {
            // At 21:45 both expressions carry 45 and then 21; the weekly one puts 5 for Friday
            // where the daily one has 0/1.
            var time = new DateTimeOffset(2026, 1, 5, 21, 45, 0, TimeSpan.Zero);

            Assert.Equal("* 45 21 0/1 * * *", IntervalOption.OneDay.ToIntervalExpression(time, DayOfWeek.Friday).ToString());
            Assert.Equal("* 45 21 * * 5 *", IntervalOption.OneWeek.ToIntervalExpression(time, DayOfWeek.Friday).ToString());
            Assert.Equal(IntervalOptionEnumExtensions.NeverIntervalExpression, IntervalOption.Never.ToIntervalExpression(time, DayOfWeek.Friday));
            Assert.Equal(IntervalOptionEnumExtensions.ImmediateIntervalExpression, IntervalOption.Immediate.ToIntervalExpression(time, DayOfWeek.Friday));
        }

        [Fact]
        public void UnknownIncrementsFallBackToImmediateUpload()
        {
            // 7 minutes and 12 hours match no option, so both read back as Immediate.
            Assert.Equal(IntervalOption.Immediate, 7.MinutelyIncrementValueToIntervalOption());
            Assert.Equal(IntervalOption.Immediate, 12.HourlyIncrementValueToIntervalOption());
        }
    }
}
