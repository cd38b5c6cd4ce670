using Amazon.CloudDrive.Database;

namespace Amazon.CloudDrive.Helpers.SupportedContentTypes
{
    /// <summary>
    /// Service to check to see if a file name can be synced to Drive.
    /// </summary>
    public interface IMimeMapping
    {
        /// <summary>
        /// Checks to see if filename is a supported image type.
        /// </summary>
        /// <param name="fileName">File name to check.</param>
        bool IsImageType(string fileName);

        /// <summary>
        /// Checks to see if filename is a supported image sidecar type.
        /// </summary>
        /// <param name="fileName">File name to check.</param>
        bool IsImageSidecar(string fileName);

        /// <summary>
        /// Checks to see if filename is a supported video type.
        /// </summary>
        /// <param name="fileName">File name to check.</param>
        bool IsVideoType(string fileName);

        /// <summary>
        /// Checks to see if filename is a supported video sidecar type.
        /// </summary>
        /// <param name="fileName">File name to check.</param>
        bool IsVideoSidecar(string fileName);

        /// <summary>
        /// Checks to see if filename is a supported "Other" type.
        /// </summary>
        /// <param name="fileName">File name to check.</param>
        bool IsOtherType(string fileName);

        /// <summary>
        /// Return the appropriate content type for a given filename.
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        ContentType GetContentType(string fileName);
    }
}
