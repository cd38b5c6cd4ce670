/*
 * Checks two file-backed stores against real files in a temporary folder. The metrics database
 * must create its missing folder and file on first open, and a second instance on the same path
 * must see the row the first one wrote. The settings store reads a file while another handle holds
 * it exclusively, and must still keep that file's existing values when a later Set writes to it.
 * Each test instance gets its own folder, which Dispose deletes recursively.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database.Metrics;
using Amazon.CloudDrive.Database.Settings;
using Xunit;

namespace AmazonCloudDrive.Tests.Data
{
    public class DatabaseTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("databases").FullName;

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void DatabaseFileIsCreatedMigratedOnceAndKeepsItsRows()
        {
            var path = Path.Combine(_folder, "db", "app-metrics.db");
            // DispatchProxy builds an IAppInfo whose every member call goes to NoAppInfo.Invoke
            // and returns null.
            var appInfo = DispatchProxy.Create<IAppInfo, NoAppInfo>();

            var first = new MetricsDatabase(appInfo, path);
            first.AddHealthMetric("Upload", new Dictionary<string, long> { ["FileSuccess"] = 2 });
            var reopened = new MetricsDatabase(appInfo, path);

            Assert.True(File.Exists(path));
            var row = Assert.Single(reopened.GetAllHealthMetrics());
            Assert.Equal(("Upload", "FileSuccess", 2L), (row.Metric, row.Counter, row.Value));
        }

        [Fact]
        public void SettingsFileLockedAtFirstReadKeepsItsValuesWhenASettingIsSaved()
        {
            var path = Path.Combine(_folder, "settings.json");
            File.WriteAllText(path, "{ \"Kept\": 7 }");
            var settings = new SettingsDatabase(path);

            using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
            {
                // The FileShare.None handle blocks this first read, so Get returns the default 0
                // and not the 7 in the file.
                Assert.Equal(0, settings.Get<int>("Kept"));
            }

            Assert.True(settings.Set("Added", 1));
            Assert.Equal(7, new SettingsDatabase(path).Get<int>("Kept"));
        }

        public class NoAppInfo : DispatchProxy
        {
            protected override object Invoke(MethodInfo targetMethod, object[] args) => null;
        }
    }
}
