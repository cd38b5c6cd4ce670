using Amazon.CloudDrive.Database.ManualUpload;
using Xunit;

namespace AmazonCloudDrive.Tests.Data
{
    // What a backup's content filter lets through, by the supported content types' extensions.
    public class ContentFilterRulesTests
    {
        /// <summary>
        /// Extension matching ignores case, so ".JPG" counts as a photo. A path with no extension
        /// matches no filter, not even the combined one.
        /// </summary>
        [Theory]
        [InlineData(ContentFilter.Photos, "/p/IMG_1.JPG", true)]
        [InlineData(ContentFilter.Photos, "/p/clip.mov", false)]
        [InlineData(ContentFilter.Videos, "/p/clip.mov", true)]
        [InlineData(ContentFilter.PhotosAndVideo, "/p/notes.txt", false)]
        [InlineData(ContentFilter.PhotosAndVideo, "/p/no-extension", false)]
        public void OnlyPhotosAndVideosOfTheChosenKindsMatch(ContentFilter filter, string path, bool matches)
        {
            Assert.Equal(matches, filter.Matches(path));
        }

        [Fact]
        public void EverythingScansAsMediaOnlyAndOtherFiltersStayAsTheyAre()
        {
            // A media-only scan turns Everything into PhotosAndVideo and leaves every narrower
            // filter as it is.
            Assert.Equal(ContentFilter.PhotosAndVideo, ContentFilter.Everything.ForMediaOnly());
            Assert.Equal(ContentFilter.Videos, ContentFilter.Videos.ForMediaOnly());
        }
    }
}
