namespace Amazon.CloudDrive.Infrastructure
{
    using System;
    using System.Collections.Generic;

    /// <summary>
    /// The machine the app runs on: its file name limits and the names it will not sync, its OS,
    /// and the customer's localization and domain.
    /// </summary>
    public class Environment : IEnvironment
    {
        public Environment(ILocalization localization, IDomainProvider domainProvider)
        {
            Localization = localization ?? throw new ArgumentNullException(nameof(localization));
            DomainProvider = domainProvider ?? throw new ArgumentNullException(nameof(domainProvider));
        }

        /// <summary>
        /// NAME_MAX of the Mac file systems.
        /// </summary>
        public int OsFileNameLimit => 255;

        /// <summary>
        /// PATH_MAX of the Mac.
        /// </summary>
        public int OsFilePathLimit => 1024;

        public OSType OSType => OSType.Mac;

        public List<string> InvalidFileNames { get; } = new List<string> { ".", "..", ".DS_Store", "Icon\r" };

        /// <summary>
        /// The machine's, for the settings of this namespace that read Environment.X.
        /// </summary>
        public static int ProcessorCount => System.Environment.ProcessorCount;

        public static string MachineName => System.Environment.MachineName;

        string IEnvironment.MachineName => MachineName;

        /// <summary>
        /// The name and version of the running .NET, e.g. for the feedback form and the log header.
        /// </summary>
        public string DotNet => System.Runtime.InteropServices.RuntimeInformation.FrameworkDescription;

        /// <summary>
        /// The version of the running .NET (the support check compares it).
        /// </summary>
        public Version DotNetVersion => System.Environment.Version;

        public string OSUserName => System.Environment.UserName;

        public ILocalization Localization { get; }

        public IDomainProvider DomainProvider { get; }

        /// <summary>
        /// The OS name and version, e.g. for the feedback form.
        /// </summary>
        public string OS => System.Environment.OSVersion.VersionString;

        /// <summary>
        /// The version of the running macOS (the settings documents and the support check use it).
        /// </summary>
        public Version OSVersion => new Version((int)Foundation.NSProcessInfo.ProcessInfo.OperatingSystemVersion.Major, (int)Foundation.NSProcessInfo.ProcessInfo.OperatingSystemVersion.Minor, (int)Foundation.NSProcessInfo.ProcessInfo.OperatingSystemVersion.PatchVersion);

        /// <summary>
        /// The machine's model, a word fit for a URL (e.g. linux-x64).
        /// </summary>
        public string OSModel => System.Runtime.InteropServices.RuntimeInformation.RuntimeIdentifier;
    }
}
