/*
 * Turns an IntervalExpression back into schedule terms by classifying each field with one part
 * regex as "*", "offset/increment", "start-end" or a plain number. ToBackupItemInterval maps those
 * classes onto a BackupItemInterval option, time and day. GetNextAfter uses that option to pick
 * how it computes the first due time at or after a moment. GetNext instead shifts a start time by
 * the minute, hour and day-of-week fields in turn.
 */
using System;
using System.Text.RegularExpressions;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Helpers;
using static Amazon.CloudDrive.Helpers.DateTimeExtensions;

namespace Amazon.CloudDrive.Intervals {
    public static class IntervalExpressionExtensions {
        private const char AnyValueChar = '*';
        private const char IncrementChar = '/';
        private const char RangeChar = '-';

        private const string AnyValueGroup = "anyValue";
        private const string IncrementGroup = "hasIncrement";
        private const string OffsetValueGroup = "offset";
        private const string IncrementValueGroup = "increment";
        private const string RangeGroup = "hasRange";
        private const string RangeMinGroup = "rangeMin";
        private const string RangeMaxGroup = "rangeMax";
        private const string SpecificValueGroup = "specific";

        /// <summary>
        /// Branches are tried in order at each position, so "0/15" is taken as an increment before
        /// the plain-number branch can read its "0"; the match is unanchored and a new Regex is
        /// built on each access.
        /// </summary>
        private static Regex IntervalExpressionPartRegex => new Regex($"(?<{AnyValueGroup}>[\\{AnyValueChar}])|" +
                                                                     $"(?<{IncrementGroup}>((?<{OffsetValueGroup}>[\\d]+)\\{IncrementChar}(?<{IncrementValueGroup}>[\\d]+)))|" +
                                                                     $"(?<{RangeGroup}>(?<{RangeMinGroup}>[\\d]+)\\{RangeChar}(?<{RangeMaxGroup}>[\\d]+))|" +
                                                                     $"(?<{SpecificValueGroup}>[\\d]+)",
            RegexOptions.Compiled);

        /// <summary>
        /// The first hit wins, checked in this order: minute increment, hour increment, daily,
        /// weekly, then a year increment of exactly 100 meaning Never; anything else yields a
        /// default BackupItemInterval.
        /// </summary>
        public static BackupItemInterval ToBackupItemInterval(this IntervalExpression expression) {
            if (expression == null) {
                throw new ArgumentNullException(nameof(expression));
            }

            var minuteIncrementValue = IntervalExpressionPartRegex.Match(expression.Minute);
            var hourIncrementValue = IntervalExpressionPartRegex.Match(expression.Hour);
            if (TryGetIncrementValue(minuteIncrementValue, out var minutes)) {
                return new BackupItemInterval {
                    Option = minutes.MinutelyIncrementValueToIntervalOption()
                };
            }

            if (TryGetIncrementValue(hourIncrementValue, out var hours)) {
                return new BackupItemInterval {
                    Option = hours.HourlyIncrementValueToIntervalOption()
                };
            }

            var atMinute = TryGetSpecificValue(minuteIncrementValue, out var minute);
            var atHour = TryGetSpecificValue(hourIncrementValue, out var hour);

            // Daily is tested before weekly, so "* 30 2 0/1 * * *" gives OneDay with Time parsed
            // from "2:30", even if a day of week is also set.
            if (TryGetIncrementValue(expression.DayOfMonth, out var days) && atMinute && atHour) {
                return new BackupItemInterval {
                    Option = IntervalOption.OneDay,
                    Time = DateTimeOffset.Parse($"{hour}:{minute}")
                };
            }

            if (TryGetSpecificValue(expression.DayOfWeek, out var dayOfWeek) && atHour && atMinute) {
                return new BackupItemInterval {
                    Option = IntervalOption.OneWeek,
                    Time = DateTimeOffset.Parse($"{hour}:{minute}"),
                    Day = (DayOfWeek) dayOfWeek
                };
            }

            var yearIncrementValue = IntervalExpressionPartRegex.Match(expression.Year);
            if (TryGetIncrementValue(yearIncrementValue, out var years) && years == 100) {
                return new BackupItemInterval {
                    Option = IntervalOption.Never
                };
            }

            return new BackupItemInterval();
        }

        /// <summary>
        /// Yields the increment, not the offset: "5/10" gives 10, while "*", "7" or "9-17" give
        /// false and 0.
        /// </summary>
        public static bool TryGetIncrementValue(string expressionPart, out int incrementValue) {
            if (expressionPart == null) {
                throw new ArgumentNullException(nameof(expressionPart));
            }

            incrementValue = 0;
            var expressionPartMatch = IntervalExpressionPartRegex.Match(expressionPart);
            return TryGetIncrementValue(expressionPartMatch, out incrementValue);
        }

        public static bool TryGetSpecificValue(string expressionPart, out int specificValue) {
            if (expressionPart == null) {
                throw new ArgumentNullException(nameof(expressionPart));
            }

            specificValue = 0;
            var expressionPartMatch = IntervalExpressionPartRegex.Match(expressionPart);
            return TryGetSpecificValue(expressionPartMatch, out specificValue);
        }

        /// <summary>
        /// baseTime matters only for the minute and hour options; a case whose fields fail to
        /// re-parse returns afterTime.
        /// </summary>
        public static DateTimeOffset GetNextAfter(this IntervalExpression expression, DateTimeOffset baseTime, DateTimeOffset afterTime) {
            if (expression == null) {
                throw new ArgumentNullException(nameof(expression));
            }

            var intervalOption = expression.ToBackupItemInterval().Option;
            switch (intervalOption) {
                case IntervalOption.Immediate:
                    return afterTime;
                case IntervalOption.FiveMinutes:
                case IntervalOption.TenMinutes:
                case IntervalOption.ThirtyMinutes:
                    if (!TryGetIncrementValue(expression.Minute, out var minutes)) {
                        return afterTime;
                    }

                    return GetNextAfter(baseTime, afterTime, TimeSpan.FromMinutes(minutes));
                case IntervalOption.OneHour:
                case IntervalOption.ThreeHours:
                case IntervalOption.SixHours:
                    if (!TryGetIncrementValue(expression.Hour, out var hours)) {
                        return afterTime;
                    }

                    // Hours are converted to minutes so both branches share one overload; "0/3"
                    // gives 180 minutes.
                    return GetNextAfter(baseTime, afterTime, TimeSpan.FromMinutes(hours * 60));
                case IntervalOption.OneDay:
                    if (!TryGetSpecificValue(expression.Hour, out var specificHour) ||
                        !TryGetSpecificValue(expression.Minute, out var specificMinute)) {
                        return afterTime;
                    }

                    // Builds today's date at the fixed time in afterTime's offset. A time already
                    // passed moves to the next day; one equal to afterTime is kept, so afterTime
                    // 14:00 with 02:30 gives 02:30 tomorrow.
                    var dayDate = new DateTimeOffset(afterTime.Year, afterTime.Month, afterTime.Day, specificHour, specificMinute, 0, afterTime.Offset);
                    return dayDate < afterTime ? dayDate.AddDays(1) : dayDate;
                case IntervalOption.OneWeek:
                    if (!TryGetSpecificValue(expression.Hour, out var weekSpecificHour) ||
                        !TryGetSpecificValue(expression.Minute, out var weekSpecificMinute) ||
                        !TryGetSpecificValue(expression.DayOfWeek, out var weekSpecificDayOfWeek)) {
                        return afterTime;
                    }

                    // Afternoon Wednesday 10:00 with Monday 09:00 shifts by 1 - 3 = -2 days to the
                    // past Monday, so 7 days are added.
                    var weekDate = new DateTimeOffset(afterTime.Year, afterTime.Month, afterTime.Day, weekSpecificHour, weekSpecificMinute, 0, afterTime.Offset) +
                                   TimeSpan.FromDays(weekSpecificDayOfWeek - (int) afterTime.DayOfWeek);
                    return weekDate < afterTime ? weekDate.AddDays(7) : weekDate;
                case IntervalOption.Never:
                    //keep any context like hour/minute etc but it will never approach
                    TryGetIncrementValue(expression.Year, out var years);
                    var neverDate = new DateTimeOffset(afterTime.Year + years, afterTime.Month, afterTime.Day, afterTime.Hour, afterTime.Minute, afterTime.Second,
                        TimeSpan.FromSeconds(0));
                    return neverDate;
                default:
                    throw new ArgumentOutOfRangeException($"Unknown {nameof(intervalOption)} '{intervalOption}'");
            }
        }

        /// <summary>
        /// baseOffset is baseTime's distance from its Floor value for this interval, and that
        /// distance is added to afterTime's Ceil value.
        /// </summary>
        private static DateTimeOffset GetNextAfter(DateTimeOffset baseTime, DateTimeOffset afterTime, TimeSpan interval) {
            var floor = baseTime.Floor(interval);
            var baseOffset = baseTime - floor;
            var ceil = afterTime.Ceil(interval);
            return ceil + baseOffset;
        }

        /// <summary>
        /// Each step works on the previous step's result, and a result earlier than baseTime is
        /// pushed forward one hour, one day or one week; seconds are never changed.
        /// </summary>
        public static DateTimeOffset GetNext(this IntervalExpression expression, DateTimeOffset baseTime) {
            if (expression == null) {
                throw new ArgumentNullException(nameof(expression));
            }

            var next = baseTime;
            // next.AddMinutes binds to next as it is when the arguments are evaluated.
            next = GetNext(next, expression.Minute, next.Minute, next.AddMinutes);
            if (next < baseTime) {
                next = next.AddHours(1);
            }

            next = GetNext(next, expression.Hour, next.Hour, next.AddHours);
            if (next < baseTime) {
                next = next.AddDays(1);
            }

            next = GetNext(next, expression.DayOfWeek, (int) next.DayOfWeek, next.AddDays);
            if (next < baseTime) {
                next = next.AddDays(7);
            }

            return next;
        }

        /// <summary>
        /// The timeFunction argument counts units of this field and may be negative; "*" or text
        /// that no branch parses leaves next unchanged.
        /// </summary>
        private static DateTimeOffset GetNext(DateTimeOffset next, string expressionToParse, int baseTimeValue, Func<double, DateTimeOffset> timeFunction) {
            var expressionPartMatch = IntervalExpressionPartRegex.Match(expressionToParse);
            if (!expressionPartMatch.Groups[AnyValueGroup].Success) {
                if (expressionPartMatch.Groups[IncrementGroup].Success) {
                    // With "0/15" at minute 7 the shift is 15 - 7 % 15 = 8; at minute 15 it is 15,
                    // so an exact slot moves on to 30. An increment of 0 shifts by 0 and skips the
                    // modulo.
                    if (int.TryParse(expressionPartMatch.Groups[OffsetValueGroup].Value, out var offsetValue) &&
                        int.TryParse(expressionPartMatch.Groups[IncrementValueGroup].Value, out var incrementValue)) {
                        // Before the offset, jump to the offset; otherwise move to the next slot
                        // aligned to offset + k*increment.
                        next = timeFunction(baseTimeValue < offsetValue
                            ? offsetValue - baseTimeValue
                            : incrementValue > 0
                                ? incrementValue - (baseTimeValue - offsetValue) % incrementValue
                                : incrementValue);
                    }
                } else if (expressionPartMatch.Groups[RangeGroup].Success) {
                    if (int.TryParse(expressionPartMatch.Groups[RangeMinGroup].Value, out var rangeStart) &&
                        int.TryParse(expressionPartMatch.Groups[RangeMaxGroup].Value, out var rangeEnd)) {
                        // With hours "9-17", 12 steps to 13, while 17 shifts by -8 to 9 the same
                        // day, and the caller adds a day.
                        next = timeFunction(baseTimeValue < rangeStart || baseTimeValue >= rangeEnd
                            ? rangeStart - baseTimeValue
                            : 1);
                    }
                } else if (expressionPartMatch.Groups[SpecificValueGroup].Success) {
                    if (int.TryParse(expressionPartMatch.Groups[SpecificValueGroup].Value, out var specificValue)) {
                        next = timeFunction(specificValue - baseTimeValue);
                    }
                }
            }

            return next;
        }

        /// <summary>
        /// Only the increment branch counts; digits too long for int fail TryParse.
        /// </summary>
        private static bool TryGetIncrementValue(Match expressionMatch, out int incrementValue) {
            incrementValue = 0;
            return expressionMatch.Groups[IncrementGroup].Success && int.TryParse(expressionMatch.Groups[IncrementValueGroup].Value, out incrementValue);
        }

        /// <summary>
        /// Only a plain number counts; "0/15" gives false because its own branch matches first.
        /// </summary>
        private static bool TryGetSpecificValue(Match expressionMatch, out int specificValue) {
            specificValue = 0;
            return expressionMatch.Groups[SpecificValueGroup].Success && int.TryParse(expressionMatch.Groups[SpecificValueGroup].Value, out specificValue);
        }
    }
}
