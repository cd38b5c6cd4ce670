using System.Collections.Generic;

namespace Amazon.CloudDrive.Services
{
    /// <summary>
    /// Facts about one request that the handlers read back from the request's property bag: the
    /// metric name of the call and, for uploads, the file sent.
    /// </summary>
    public class AmazonHttpRequestProperties
    {
        public const string MethodNameKey = "Amazon.CloudDrive.MethodName";
        public const string FileNameKey = "Amazon.CloudDrive.FileName";

        public AmazonHttpRequestProperties()
        {
        }

        /// <summary>
        /// Reads the values a CreateRequest call stored on the request; absent keys keep the
        /// defaults.
        /// </summary>
        public AmazonHttpRequestProperties(IDictionary<string, object> properties)
        {
            if (properties == null)
            {
                return;
            }
            if (properties.TryGetValue(MethodNameKey, out var methodName) && methodName is HealthMetrics.Request request)
            {
                MethodName = request;
            }
            if (properties.TryGetValue(FileNameKey, out var fileName))
            {
                FileName = fileName as string;
            }
        }

        public HealthMetrics.Request MethodName { get; set; } = HealthMetrics.Request.Unknown;

        public string FileName { get; set; }

        /// <summary>
        /// Stores the values on the request's property bag.
        /// </summary>
        public void CopyTo(IDictionary<string, object> properties)
        {
            properties[MethodNameKey] = MethodName;
            if (FileName != null)
            {
                properties[FileNameKey] = FileName;
            }
        }
    }
}
