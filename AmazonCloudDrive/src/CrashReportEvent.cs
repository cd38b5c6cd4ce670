using System;
using System.Collections.Generic;
using System.Text;
using Serilog.Events;
using Serilog.Parsing;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// A crash report as a log event: written by the crash report sink to one file per crash
    /// bucket (EventsHash), its message being the whole report (app, device, crash type and body).
    /// </summary>
    public class CrashReportEvent : LogEvent
    {
        private static readonly MessageTemplate ReportTemplate = new MessageTemplateParser().Parse("{CrashReport:l}");

        private CrashReportEvent(string eventsHash, IEnumerable<LogEventProperty> properties)
            : base(DateTimeOffset.Now, LogEventLevel.Fatal, null, ReportTemplate, properties)
        {
            EventsHash = eventsHash;
        }

        /// <summary>
        /// The crash bucket: crashes with the same descriptor share one report file.
        /// </summary>
        public string EventsHash { get; }

        public static CrashReportEvent Create(IAppInfo appInfo, IEnvironment environment, string crashDescriptor, string crashType, string crashArtifact, string source)
        {
            if (crashDescriptor == null) throw new ArgumentNullException(nameof(crashDescriptor));

            var report = new StringBuilder();
            report.AppendLine($"Process: {appInfo?.PackageName}");
            report.AppendLine($"Version: {appInfo?.Version} ({appInfo?.CommitId})");
            report.AppendLine($"Device: {appInfo?.DeviceTypeId} {appInfo?.DeviceSerialId}");
            report.AppendLine($"OS: {environment?.OSType} {System.Environment.OSVersion}");
            report.AppendLine($"Session: {App.SessionId}");
            report.AppendLine($"Date: {DateTimeOffset.Now:yyyy-MM-dd HH:mm:ss.fff zzz}");
            report.AppendLine($"CrashType: {crashType}");
            report.AppendLine($"CrashDescriptor: {crashDescriptor}");
            report.AppendLine();
            report.Append(crashArtifact);

            var properties = new List<LogEventProperty>
            {
                new LogEventProperty("CrashReport", new ScalarValue(report.ToString())),
                new LogEventProperty("CrashType", new ScalarValue(crashType)),
                new LogEventProperty("CrashDescriptor", new ScalarValue(crashDescriptor)),
                new LogEventProperty("Source", new ScalarValue(source))
            };

            return new CrashReportEvent(crashDescriptor, properties);
        }
    }
}
