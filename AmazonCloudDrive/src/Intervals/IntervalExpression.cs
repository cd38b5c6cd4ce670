/*
 * Builds, parses, compares and prints a schedule expression of seven text fields: second, minute,
 * hour, day of month, month, day of week and year, each defaulting to "*". The static factories
 * start from the all-"*" constructor and overwrite one to three fields through object
 * initializers. They use helpers that range-check integers against the limit constants and format
 * them as "n", "offset/increment" or "start-end". TryParse splits text into the seven fields with
 * a named-group regex, and ToString joins them with single spaces in the same order. Fields
 * without inner whitespace therefore survive a print and a parse unchanged under Equals.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Text.RegularExpressions;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Intervals {
    public class IntervalExpression : IEquatable<IntervalExpression> {
        #region limits

        /// <summary>
        /// Inclusive bounds that the factory helpers check each integer against; strings given to
        /// the constructor or read by TryParse are stored without any check against them.
        /// </summary>
        private const int MaxSeconds = 59;

        private const int MinSeconds = 0;

        private const int MaxMinutes = 59;

        private const int MinMinutes = 0;

        private const int MaxHours = 23;

        private const int MinHours = 0;

        private const int MaxDays = 31;

        private const int MinDays = 0;

        private const int MinDaysOfWeek = 0;

        private const int MaxDaysOfWeek = 6;

        #endregion

        /// <summary>
        /// Separator that ToString places between fields; TryParse's regex accepts any single
        /// whitespace character in that position.
        /// </summary>
        private const string ExpressionBoundary = " ";

        /// <summary>
        /// Only the increment is range-checked against [0, 59] and the offset is written as given,
        /// so CreateSecondsTrigger(5, 10) sets Second to "5/10" and prints "5/10 * * * * * *".
        /// </summary>
        public static IntervalExpression CreateSecondsTrigger(int offset, int incrementSeconds) {
            return new IntervalExpression {
                Second = CreateIncrementValueTrigger(nameof(Second), offset, incrementSeconds, MinSeconds, MaxSeconds)
            };
        }

        /// <summary>
        /// CreateMinuteTrigger(30) sets Minute to "30" and leaves the other six fields "*"; 60
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public static IntervalExpression CreateMinuteTrigger(int atMinute) {
            return new IntervalExpression {
                Minute = CreateSpecificValueTrigger(nameof(Minute), atMinute, MinMinutes, MaxMinutes),
            };
        }

        public static IntervalExpression CreateMinuteTrigger(int offset, int incrementMinute) {
            return new IntervalExpression {
                Minute = CreateIncrementValueTrigger(nameof(Minute), offset, incrementMinute, MinMinutes, MaxMinutes),
            };
        }

        /// <summary>
        /// Range already guarantees Start &lt;= End, so only its ends are checked against [0, 59];
        /// Range(0, 15) gives Minute "0-15".
        /// </summary>
        public static IntervalExpression CreateMinuteTrigger(Range<int> rangeMinutes) {
            if (rangeMinutes == null) {
                throw new ArgumentNullException(nameof(rangeMinutes));
            }

            return new IntervalExpression {
                Minute = CreateRangeValueTrigger(nameof(Minute), rangeMinutes, MinMinutes, MaxMinutes),
            };
        }

        public static IntervalExpression CreateHourTrigger(int atHour) {
            return new IntervalExpression {
                Hour = CreateSpecificValueTrigger(nameof(Hour), atHour, MinHours, MaxHours),
            };
        }

        public static IntervalExpression CreateHourTrigger(int offset, int incrementHour) {
            return new IntervalExpression {
                Hour = CreateIncrementValueTrigger(nameof(Hour), offset, incrementHour, MinHours, MaxHours),
            };
        }

        /// <summary>
        /// Range(9, 17) yields Hour "9-17"; an End above 23 throws.
        /// </summary>
        public static IntervalExpression CreateHourTrigger(Range<int> rangeHours) {
            if (rangeHours == null) {
                throw new ArgumentNullException(nameof(rangeHours));
            }

            return new IntervalExpression {
                Hour = CreateRangeValueTrigger(nameof(Hour), rangeHours, MinHours, MaxHours),
            };
        }

        /// <summary>
        /// Day of month always gets offset 0, so CreateDailyTrigger(30, 2) produces "* 30 2 0/1 * *
        /// *"; dayIncrements is checked against [0, 31].
        /// </summary>
        public static IntervalExpression CreateDailyTrigger(int atMinute, int atHour, int dayIncrements = 1) {
            return new IntervalExpression {
                Minute = CreateSpecificValueTrigger(nameof(Minute), atMinute, MinMinutes, MaxMinutes),
                Hour = CreateSpecificValueTrigger(nameof(Hour), atHour, MinHours, MaxHours),
                DayOfMonth = CreateIncrementValueTrigger(nameof(DayOfMonth), 0, dayIncrements, MinDays, MaxDays)
            };
        }

        /// <summary>
        /// The DayOfWeek enum is stored as its integer, with Sunday as 0, so (0, 9,
        /// DayOfWeek.Monday) produces "* 0 9 * * 1 *".
        /// </summary>
        public static IntervalExpression CreateWeeklyTrigger(int atMinute, int atHour, DayOfWeek onDay) {
            return new IntervalExpression {
                Minute = CreateSpecificValueTrigger(nameof(Minute), atMinute, MinMinutes, MaxMinutes),
                Hour = CreateSpecificValueTrigger(nameof(Hour), atHour, MinHours, MaxHours),
                DayOfWeek = CreateSpecificValueTrigger(nameof(DayOfWeek), (int) onDay, MinDaysOfWeek, MaxDaysOfWeek),
            };
        }

        /// <summary>
        /// Null or empty input returns false before the regex runs; otherwise the result is true
        /// exactly when the regex matched and the seven groups were copied in.
        /// </summary>
        public static bool TryParse([CanBeNull] string expression, [CanBeNull] out IntervalExpression interval) {
            interval = null;
            if (string.IsNullOrEmpty(expression)) {
                return false;
            }

            // The regex needs seven runs of non-whitespace, each but the last followed by one
            // whitespace character; "0 0 *" has too few, so interval stays null.
            var regexMatch = IntervalExpressionRegex.Match(expression);
            if (regexMatch.Success) {
                interval = new IntervalExpression {
                    Second = regexMatch.Groups["second"].Value,
                    Minute = regexMatch.Groups["minute"].Value,
                    Hour = regexMatch.Groups["hour"].Value,
                    DayOfMonth = regexMatch.Groups["dayOfMonth"].Value,
                    Month = regexMatch.Groups["month"].Value,
                    DayOfWeek = regexMatch.Groups["dayOfWeek"].Value,
                    Year = regexMatch.Groups["year"].Value
                };
            }

            return interval != null;
        }

        /// <summary>
        /// Group names map one-to-one onto the properties, in ToString order; each access builds a
        /// new Regex instance.
        /// </summary>
        private static Regex IntervalExpressionRegex => new Regex(
            "(?<second>[\\S]+)\\s" +
            "(?<minute>[\\S]+)\\s" +
            "(?<hour>[\\S]+)\\s" +
            "(?<dayOfMonth>[\\S]+)\\s" +
            "(?<month>[\\S]+)\\s" +
            "(?<dayOfWeek>[\\S]+)\\s" +
            "(?<year>[\\S]+)",
            RegexOptions.Compiled);

        /// <summary>
        /// Shared validator: a value outside the inclusive [min, max] throws
        /// ArgumentOutOfRangeException naming the field; otherwise its decimal text is returned.
        /// </summary>
        private static string CreateSpecificValueTrigger(string fieldName, int value, int min, int max) {
            if (value < min || value > max) {
                throw new ArgumentOutOfRangeException($"{fieldName} value should be in the range [{min} - {max}] (inclusive); but was {value}");
            }

            return value.ToString();
        }

        /// <summary>
        /// Range-checks only incrementValue; for minutes, offset 3 and increment 20 give "3/20".
        /// </summary>
        private static string CreateIncrementValueTrigger(string fieldName, int offset, int incrementValue, int min, int max) {
            return $"{offset}/{CreateSpecificValueTrigger(fieldName, incrementValue, min, max)}";
        }

        /// <summary>
        /// The public callers null-check range before it gets here.
        /// </summary>
        private static string CreateRangeValueTrigger(string fieldName, Range<int> range, int min, int max) {
            if (range.Start < min || range.End > max) {
                throw new ArgumentOutOfRangeException(
                    $"Range value for {fieldName} value should be in the range [{min} - {max}] (inclusive); but was [{range.Start} - {range.End}]");
            }

            return $"{range.Start}-{range.End}";
        }


        /// <summary>
        /// Second expression string. Format ranges from '0-59'. 'Offset/Increment' format is also supported. '-' for range, '/' for Offset/Increment
        /// </summary>
        public string Second { get; private set; }

        /// <summary>
        /// Minute expression string. Format ranges from '0-59'. 'Offset/Increment' format is also supported. '-' for range, '/' for Offset/Increment
        /// </summary>
        public string Minute { get; private set; }

        /// <summary>
        /// Hour expression string. Format ranges from '0-23'. 'Offset/Increment' format is also supported. '-' for range, '/' for Offset/Increment
        /// </summary>
        public string Hour { get; private set; }

        /// <summary>
        /// DayOfMonth expression string. Format ranges from '0-31'. 'Offset/Increment' format is also supported. '-' for range, '/' for Offset/Increment
        /// </summary>
        public string DayOfMonth { get; private set; }

        /// <summary>
        /// Month expression string.
        /// </summary>
        public string Month { get; private set; }

        /// <summary>
        /// DayOfWeek expression string. Format ranges from '0-6'. 'Offset/Increment' format is also supported. '-' for range, '/' for Offset/Increment
        /// </summary>
        public string DayOfWeek { get; private set; }

        /// <summary>
        /// Year expression string. 'Offset/Increment' format is supported.
        /// </summary>
        public string Year { get; private set; }

        /// <summary>
        /// Each field defaults to "*", which GetNext leaves unconstrained; a null argument throws
        /// ArgumentNullException, so the factories and TryParse only ever overwrite non-null
        /// fields.
        /// </summary>
        public IntervalExpression(
            string second = "*",
            string minute = "*",
            string hour = "*",
            string dayOfMonth = "*",
            string month = "*",
            string dayOfWeek = "*",
            string year = "*"
        ) {
            Second = second ?? throw new ArgumentNullException(nameof(second));
            Minute = minute ?? throw new ArgumentNullException(nameof(minute));
            Hour = hour ?? throw new ArgumentNullException(nameof(hour));
            DayOfMonth = dayOfMonth ?? throw new ArgumentNullException(nameof(dayOfMonth));
            Month = month ?? throw new ArgumentNullException(nameof(month));
            DayOfWeek = dayOfWeek ?? throw new ArgumentNullException(nameof(dayOfWeek));
            Year = year ?? throw new ArgumentNullException(nameof(year));
        }

        /// <summary>
        /// Compares the fields one by one as ordinal strings, so "0/5" and "00/5" differ even
        /// though GetNext reads both as offset 0 and increment 5.
        /// </summary>
        public bool Equals([CanBeNull] IntervalExpression otherExpression) {
            if (otherExpression == null) {
                return false;
            }

            return string.Equals(Second, otherExpression.Second)
                   && string.Equals(Minute, otherExpression.Minute)
                   && string.Equals(Hour, otherExpression.Hour)
                   && string.Equals(DayOfMonth, otherExpression.DayOfMonth)
                   && string.Equals(Month, otherExpression.Month)
                   && string.Equals(DayOfWeek, otherExpression.DayOfWeek)
                   && string.Equals(Year, otherExpression.Year);
        }

        /// <summary>
        /// The all-default instance prints "* * * * * * *".
        /// </summary>
        public override string ToString() {
            return $"{Second}{ExpressionBoundary}{Minute}{ExpressionBoundary}{Hour}{ExpressionBoundary}{DayOfMonth}{ExpressionBoundary}{Month}{ExpressionBoundary}{DayOfWeek}{ExpressionBoundary}{Year}";
        }
    }
}
