namespace Amazon.CloudDrive.Infrastructure
{
    /// <summary>
    /// The versions of the first-run experience stored in ICustomerSettings.FtueVersion
    /// (0: not shown yet).
    /// </summary>
    public static class Ftue
    {
        /// <summary>
        /// The personal welcome, the first-run window this app shows (ShowFtueStartupTask stores it).
        /// </summary>
        public const int PersonalWelcome = 1;
    }
}
