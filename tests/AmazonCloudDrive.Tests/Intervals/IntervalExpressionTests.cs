/*
 * Builds a daily trigger, checks its seven-field text and parses that text back to an equal value.
 * It also checks that out-of-range arguments and short text are refused.
 */
using System;
using Amazon.CloudDrive.Intervals;
using Xunit;

namespace AmazonCloudDrive.Tests.Intervals
{
    // Backup schedule intervals: the expression a schedule stores and reads back.
    public class IntervalExpressionTests
    {
        [Fact]
        public void DailyTriggerRoundTripsThroughItsText()
        {
            // The arguments 30 and 2 land in the second and third fields, and the last 2 becomes
            // the step in 0/2.
            var daily = IntervalExpression.CreateDailyTrigger(30, 2, 2);

            Assert.Equal("* 30 2 0/2 * * *", daily.ToString());
            Assert.True(IntervalExpression.TryParse(daily.ToString(), out var parsed));
            // Passing requires the parsed instance to equal the created one by value.
            Assert.Equal(daily, parsed);
        }

        [Fact]
        public void OutOfRangeValuesAndShortTextAreRefused()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => IntervalExpression.CreateDailyTrigger(60, 2));
            // Three fields are too few, and a failed parse leaves the out value null.
            Assert.False(IntervalExpression.TryParse("* * *", out var none));
            Assert.Null(none);
        }
    }
}
