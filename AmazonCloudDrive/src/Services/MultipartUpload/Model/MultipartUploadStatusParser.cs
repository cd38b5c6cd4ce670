using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;

namespace Amazon.CloudDrive.Services.MultipartUpload.Model
{
    /// <summary>
    /// Reads the service's status strings (the EnumMember values of MultipartUploadStatus).
    /// </summary>
    public static class MultipartUploadStatusParser
    {
        /// <summary>
        /// False for null or for a string the enum does not name.
        /// </summary>
        public static bool TryParse(string value, out MultipartUploadStatus status)
        {
            foreach (var field in typeof(MultipartUploadStatus).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                var wire = field.GetCustomAttributes<EnumMemberAttribute>().FirstOrDefault()?.Value;
                if (value != null && string.Equals(wire, value, StringComparison.Ordinal))
                {
                    status = (MultipartUploadStatus)field.GetValue(null);
                    return true;
                }
            }
            status = default;
            return false;
        }
    }
}
