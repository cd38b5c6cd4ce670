namespace Amazon.CloudDrive.UI.DriveWindow.DriveBackupTab
{
    using System;
    using System.Diagnostics.CodeAnalysis;

    using Amazon.CloudDrive.Database.ManualUpload;

    /// <summary>
    /// Parameters for opening the file-name conflict window for one schedule.
    /// </summary>
    [ExcludeFromCodeCoverage]
    public class FileNameConflictWindowParams
    {
    #region Constructor

        /// <summary>
        /// Initializes an instance of <see cref="FileNameConflictWindowParams"/>
        /// </summary>
        /// <param name="scheduleRecord">The <see cref="IScheduleRecord"/> to pre-select.</param>
        /// <param name="countOfConflicts">The count of conflicts to resolve</param>
        public FileNameConflictWindowParams(IScheduleRecord scheduleRecord, int countOfConflicts)
        {
            // A schedule record is required; the conflict count is taken as given, with no range
            // check.
            if (scheduleRecord == null)
            {
                throw new ArgumentNullException(nameof(scheduleRecord));
            }

            this.ScheduleRecord = scheduleRecord!;
            this.CountOfConflicts = countOfConflicts;
        }
    #endregion

    #region Properties

        /// <summary>
        /// The <see cref="ScheduleRecord"/> to pre-select.
        /// </summary>
        public IScheduleRecord ScheduleRecord { get; }

        /// <summary>
        /// The count of conflicts to resolve
        /// </summary>
        public int CountOfConflicts { get; }

        #endregion
    }
}
