using System;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Intervals;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews
{
    /// <summary>
    /// The upload interval of a backup as the UI shows it: an option, and the time (and day) for
    /// the daily and weekly ones. It is read from and written back to the schedule's interval
    /// expression.
    /// </summary>
    public sealed class BackupItemInterval : ReactiveLiteObject
    {
        /// <summary>The option of automatic uploads: files go up as soon as they are found.</summary>
        public static readonly IntervalOption Automatic = IntervalOption.Immediate;

        private IntervalOption _option = Automatic;
        private DateTimeOffset _time = DateTimeOffset.Now.Date;
        private DayOfWeek _day = DateTimeOffset.Now.DayOfWeek;
        private IntervalOption? _recordOption;

        public BackupItemInterval()
        {
        }

        /// <summary>
        /// Reads an interval expression; an empty or unreadable one gives the automatic option.
        /// </summary>
        public BackupItemInterval([CanBeNull] string intervalExpression)
        {
            ReadExpression(intervalExpression);
        }

        public BackupItemInterval([NotNull] IScheduleRecord record)
        {
            SetContext(record);
        }

        public IntervalOption Option
        {
            get => _option;
            set => this.RaiseAndSetIfChanged(ref _option, value);
        }

        public DateTimeOffset Time
        {
            get => _time;
            set => this.RaiseAndSetIfChanged(ref _time, value);
        }

        public DayOfWeek Day
        {
            get => _day;
            set => this.RaiseAndSetIfChanged(ref _day, value);
        }

        /// <summary>Takes the option, time and day from the schedule's interval expression.</summary>
        public void SetContext([NotNull] IScheduleRecord record)
        {
            if (record == null)
            {
                throw new ArgumentNullException(nameof(record));
            }

            ReadExpression(record.Interval);
            _recordOption = Option;
        }

        /// <summary>True when the option differs from the one of the schedule read by SetContext.</summary>
        public bool IntervalOptionDidChange => _recordOption.HasValue && _recordOption != Option;

        [CanBeNull]
        public IntervalExpression ConvertToIntervalExpression()
        {
            return Option.ToIntervalExpression(Time, Day);
        }

        private void ReadExpression([CanBeNull] string intervalExpression)
        {
            if (!IntervalExpression.TryParse(intervalExpression, out var expression))
            {
                Option = Automatic;
                return;
            }

            var interval = expression.ToBackupItemInterval();
            Option = interval.Option;
            Time = interval.Time;
            Day = interval.Day;
        }
    }
}
