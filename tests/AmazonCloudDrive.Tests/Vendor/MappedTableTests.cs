/*
 * Round-trips data through two SQLite database files in a temporary folder that belongs to this
 * test instance. Nodes saved by one CloudDriveDatabase are read back by a second instance opened
 * on the same path. A sync record inserted through the write callback is then looked up by its
 * local path. Every service the databases depend on comes from P, which builds a proxy that
 * answers each call with a default value. xUnit creates a new instance for each test, so each test
 * gets its own folder, which Dispose deletes with everything in it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Database.CloudDrive;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Xunit;

namespace AmazonCloudDrive.Tests.Vendor
{
    // Tables mapped by a [TableMapper] mapper (the sqlite-net extras over sqlite-net-pcl): the nodes table of the cloud
    // database keeps the nested and JSON columns of Node; a sync record written keeps its own values and takes its new id.
    public class MappedTableTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("mapped").FullName;

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void CloudDatabaseWritesAndReadsNodesThroughTheirMapper()
        {
            var path = Path.Combine(_folder, "cloud.db");
            var db = new CloudDriveDatabase(P<ICustomerInfo>(), P<IAppInfo>(), path);
            var root = new Node { NodeId = "root", Name = "Root", Kind = "FOLDER", IsRoot = true, Status = "AVAILABLE" };
            var file = new Node
            {
                NodeId = "file", Name = "a.jpg", Kind = "FILE", Status = "AVAILABLE", Parents = new List<string> { "root" },
                ContentProperties = new ContentProperties { MD5 = "abc", Size = 42, Version = 3, ContentType = "image/jpeg" },
                ClientProperties = new ClientProperties { DateCreated = new DateTimeOffset(2020, 1, 2, 3, 4, 5, TimeSpan.Zero) },
            };

            Assert.True(db.SaveNode(new[] { root, file }));
            // A second instance on the same path has to read what the first one wrote to the file,
            // so the checks below cover the mapped columns and not the objects that were written.
            var read = new CloudDriveDatabase(P<ICustomerInfo>(), P<IAppInfo>(), path);

            Assert.True(read.RootNode.IsRoot);
            var child = Assert.Single(read.GetChildNodes("root"));
            // One tuple compares the name and every nested ContentProperties field at once, so a
            // mismatch reports all of them together.
            Assert.Equal(("a.jpg", "abc", 42L, 3, "image/jpeg"), (child.Name, child.ContentProperties.MD5, child.ContentProperties.Size, child.ContentProperties.Version, child.ContentProperties.ContentType));
            Assert.Equal(file.ClientProperties.DateCreated, child.ClientProperties.DateCreated);
            // Parents is a list column; it must come back as the same single parent id.
            Assert.Equal(new[] { "root" }, child.Parents);
            Assert.Equal("file", read.GetNodeByMd5("abc").NodeId);
        }

        [Fact]
        public void WrittenRecordKeepsItsValuesAndRowIsReadThroughTheMapperSetters()
        {
            var db = new FilesSyncDatabase(P<ICustomerInfo>(), P<ICustomerSettings>(), P<IAppInfo>(), P<IAppSettings>(), P<IFilesSyncMetadata>(),
                P<ITransferEventService>(), P<IEventService>(), Path.Combine(_folder, "sync.db"));
            var record = new FilesSyncRecord { LocalPath = "/sync/docs/a.txt", NodeId = "node", Status = SyncStatus.Waiting };

            // Write returns whatever the callback returns, and Insert returns the number of
            // inserted rows, which is 1 here; Insert also fills record.Id from the new row.
            Assert.Equal(1, db.Write(conn => conn.Insert(record)));

            Assert.True(record.Id > 0);
            Assert.Equal("/sync/docs/a.txt", record.LocalPath);
            var read = db.GetFileByLocalPath("/sync/docs/a.txt");
            // LocalName and LocalParentPath are never set on the record, yet they read back as
            // "a.txt" and "/sync/docs", split from LocalPath.
            Assert.Equal((record.Id, "a.txt", "/sync/docs", "node"), (read.Id, read.LocalName, read.LocalParentPath, read.NodeId));
        }

        private static T P<T>() => DispatchProxy.Create<T, Nothing>();

        public class Nothing : DispatchProxy
        {
            /// <summary>
            /// A value-type return such as bool or int gets its default (false or 0), so callers
            /// that unbox the result do not fail; void and reference types get null.
            /// </summary>
            protected override object Invoke(MethodInfo targetMethod, object[] args) => targetMethod.ReturnType.IsValueType && targetMethod.ReturnType != typeof(void) ? Activator.CreateInstance(targetMethod.ReturnType) : null;
        }
    }
}
