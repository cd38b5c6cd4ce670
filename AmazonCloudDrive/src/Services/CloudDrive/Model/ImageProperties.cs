/*
 * Holds image metadata with EXIF-style field names.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class ImageProperties
    {
        public ImageProperties()
        {
        }

        /// <summary>
        /// Most camera values, such as aperture, exposure time and focal length, are kept as
        /// strings, so numeric ones arrive unparsed.
        /// </summary>
        public string apertureValue { get; set; }
        public string colorSpace { get; set; }
        /// <summary>
        /// The three timestamps are non-nullable, so a missing one is left at the default
        /// DateTimeOffset.
        /// </summary>
        public System.DateTimeOffset dateTime { get; set; }
        public System.DateTimeOffset dateTimeDigitized { get; set; }
        public System.DateTimeOffset dateTimeOriginal { get; set; }
        public string exposureMode { get; set; }
        public string exposureTime { get; set; }
        public string flash { get; set; }
        public string focalLength { get; set; }
        /// <summary>
        /// Pixel dimensions are ints, unlike the string-typed camera values.
        /// </summary>
        public int height { get; set; }
        public string make { get; set; }
        public string meteringMode { get; set; }
        public string model { get; set; }
        public string orientation { get; set; }
        public string resolutionUnit { get; set; }
        public string sensingMethod { get; set; }
        public string whiteBalance { get; set; }
        public int width { get; set; }
    }
}
