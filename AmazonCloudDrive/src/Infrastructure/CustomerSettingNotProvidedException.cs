namespace Amazon.CloudDrive.Infrastructure
{
    using System;

    /// <summary>
    /// A customer setting that has no value yet (the sync folder before it is chosen) was read.
    /// </summary>
    public class CustomerSettingNotProvidedException : Exception
    {
        public CustomerSettingNotProvidedException(string settingName)
            : base($"The customer setting {settingName} has not been provided.")
        {
            SettingName = settingName;
        }

        public string SettingName { get; }
    }
}
