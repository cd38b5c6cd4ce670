/*
 * Extends CloudDriveRequest with checkpoint, includePurged and limit strings, plus maxNodes and
 * chunkSize, which stay null unless set.
 */
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    [ExcludeFromCodeCoverage]
    public class GetChangesRequest : CloudDriveRequest
    {
        public string checkpoint { get; set; }

        public string includePurged { get; set; }

        public int? maxNodes { get; set; }
        public int? chunkSize { get; set; }
        public string limit { get; set; }
    }
}
