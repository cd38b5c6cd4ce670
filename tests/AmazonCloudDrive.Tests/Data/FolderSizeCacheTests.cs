/*
 * Checks that LRUCache with capacity 2 evicts by use, not by insertion order: reading "/a" leaves
 * "/b" least recently used, so adding "/c" drops "/b".
 */
using Amazon.CloudDrive.Services.FileSystem;
using Xunit;

namespace AmazonCloudDrive.Tests.Data
{
    public class FolderSizeCacheTests
    {
        [Fact]
        public void AFullCacheDropsTheLeastRecentlyUsedFolder()
        {
            var cache = new LRUCache<string, long>(2);
            cache.Put("/a", 1);
            cache.Put("/b", 2);
            cache.TryGet("/a", out _);

            cache.Put("/c", 3);

            Assert.False(cache.TryGet("/b", out _));
            Assert.Equal(1, cache.Get("/a"));
            Assert.Equal(3, cache.Get("/c"));
        }
    }
}
