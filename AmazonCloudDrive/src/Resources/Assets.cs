/*
 * Reads SQL scripts embedded in the assembly and returns them as text. Each property reads its
 * resource again on every access, by building the manifest resource name from the namespace
 * segments plus the file name.
 */
using System.Reflection;
using System.IO;

namespace Amazon.CloudDrive.Resources
{
    public static class Assets
    {
        public static string cloud_drive_scanner_cold_boot => GetAsset("cloud_drive_scanner_cold_boot.sql");
        public static string cleanup_filerecord_dupes => GetAsset("cleanup_filerecord_dupes.sql");

        private static string GetAsset(string fileName)
        {
            var assembly = typeof(Assets).GetTypeInfo().Assembly;
            // For example, cleanup_filerecord_dupes resolves to
            // "Amazon.CloudDrive.Resources.Assets.cleanup_filerecord_dupes.sql".
            var stream = assembly.GetManifestResourceStream($"{nameof(Amazon)}.{nameof(CloudDrive)}.{nameof(Resources)}.{nameof(Assets)}.{fileName}");

            var text = "";
            using (var streamReader = new StreamReader(stream))
            {
                text = streamReader.ReadToEnd();
            }

            return text;
        }
    }
}
