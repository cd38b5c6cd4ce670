using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.ManualDownload;
using Xunit;

namespace AmazonCloudDrive.Tests.Data
{
    public class DownloadConflictTests : IDisposable
    {
        private readonly string _folder = Directory.CreateTempSubdirectory("download-conflicts").FullName;

        public void Dispose() => Directory.Delete(_folder, true);

        [Fact]
        public void SiblingsWhoseNamesDifferOnlyInCaseGetNumberedNames()
        {
            var children = new[] { "a.jpg", "A.jpg", "a.jpg", "b.jpg" }.Select(n => new Node { Name = n }).ToList();

            new DownloadFilesConflictResolver().ResolveChildrenNameConflicts(children, _folder, CancellationToken.None);

            Assert.Equal(new[] { "a.jpg", "A (1).jpg", "a (2).jpg", "b.jpg" }, children.Select(c => c.Name));
        }

        [Fact]
        public void AtMoveTimeTheSameContentIsKeptAndOtherContentTakesTheNextFreeName()
        {
            var existing = Path.Combine(_folder, "photo.jpg");
            File.WriteAllText(existing, "old");
            File.WriteAllText(Path.Combine(_folder, "photo (1).jpg"), "taken");
            var resolver = new DownloadFilesConflictResolver();

            var sameContent = resolver.ResolveConflictAtMoveTime(existing, Md5("old"), CancellationToken.None);
            var otherContent = resolver.ResolveConflictAtMoveTime(existing, Md5("new"), CancellationToken.None);

            Assert.Null(sameContent);
            Assert.Equal(Path.Combine(_folder, "photo (2).jpg"), otherContent);
        }

        private static string Md5(string text) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(text))).ToLowerInvariant();
    }
}
