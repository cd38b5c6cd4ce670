/*
 * Supplies fixed application identity, storage paths and version data to two IAppInfo interfaces
 * through one class. Paths come from Constants, version parts are read from the main bundle's Info
 * dictionary on every access, and the device serial is generated once per process.
 */
namespace Amazon.CloudDrive.Infrastructure
{
    using System;
    using System.Threading;
    using Amazon.Auth.Map;
    using IAppInfo = Amazon.CloudDrive.IAppInfo;
    using Foundation;
    using Helpers;
    using Splat;

    public class AppInfo : IAppInfo, Amazon.Auth.Map.IAppInfo
    {
        /// <summary>
        /// ExecutionAndPublication lets only one thread run SerialNumberGenerator.GetSerialNumber;
        /// every later read reuses its result.
        /// </summary>
        private static readonly Lazy<string> GetLazySerialNumber = new Lazy<string>(SerialNumberGenerator.GetSerialNumber, LazyThreadSafetyMode.ExecutionAndPublication);

        public string Name => "Amazon Photos";

        public string SpectatorName => "com.amazon.clouddrive.mac";

        public string PackageName => "com.amazon.clouddrive.mac";

        public string LocalStoragePath => Constants.LocalStoragePath;

        public string DatabaseStoragePath => Constants.DatabaseStoragePath;

        public string LogsPath => Constants.LogsPath;

        public string CrashLogsPath => Constants.CrashLogsPath;

        public string InternalAppName => "CloudDriveDesktop";

        public string ThumbnailsPath => Constants.ThumbnailPath;
        public string ThisDayThumbnailsPath => Constants.ThisDayThumbnailPath;

        public string AssemblyVersion =>
            (string)(NSString)NSBundle.MainBundle.InfoDictionary.ValueForKey((NSString)"CFBundleShortVersionString");

        public string CommitId =>
            (string)(NSString)NSBundle.MainBundle.InfoDictionary.ValueForKey(new NSString("CommitId"));

        /// <summary>
        /// Short bundle version, a dot, then the bundle's CommitId value.
        /// </summary>
        public string Version => AssemblyVersion + "." + CommitId;

        public string PmetDomain => "CloudDrive";

        public string PmetSource => "CloudDriveDesktop";

        public string DeviceSerialId => GetLazySerialNumber.Value;

        bool Amazon.Auth.Map.IAppInfo.RegisterDeviceNameWithPanda => false;

        /// <summary>
        /// The error-level Obsolete attribute makes any compiled use through the interface fail;
        /// device names are read from ICustomerSettings instead.
        /// </summary>
        [Obsolete("Don't use AppInfo.DeviceName, instead use CustomerSettings.DeviceName", true)]
        string Amazon.Auth.Map.IAppInfo.DeviceName => Locator.Current.GetService<ICustomerSettings>().DeviceName;

        /// <summary>
        /// Virtual so a subclass can supply a different device type.
        /// </summary>
        public virtual string DeviceTypeId => "YOUR_DEVICE_TYPE_ID";
        
        public string HttpUserAgentName => "CloudDriveMac";
    }
}
