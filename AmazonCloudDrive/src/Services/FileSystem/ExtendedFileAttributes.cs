/*
 * Reads, writes and removes extended attributes on files through the native getxattr, setxattr and
 * removexattr calls, and treats each value as UTF-8 text. Every public method passes the attribute
 * name through Named first, so reads, writes and removals all address the same stored name.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using Amazon.CloudDrive.Helpers;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.FileSystem
{
    public class ExtendedFileAttributes : IExtendedFileAttributes
    {
        [DllImport("/usr/lib/libSystem.dylib")]
        public static extern long getxattr([MarshalAs(UnmanagedType.LPStr)] string path, [MarshalAs(UnmanagedType.LPStr)]string name, byte[] value, ulong size, uint position, int options);

        [DllImport("/usr/lib/libSystem.dylib")]
        public static extern long setxattr([MarshalAs(UnmanagedType.LPStr)] string path, [MarshalAs(UnmanagedType.LPStr)]string name, byte[] value, ulong size, uint position, int options);

        [DllImport("/usr/lib/libSystem.dylib")]
        public static extern long removexattr([MarshalAs(UnmanagedType.LPStr)] string path, [MarshalAs(UnmanagedType.LPStr)]string name);

        [DllImport("/usr/lib/libSystem.dylib", EntryPoint = "__error")]
        public static extern nint errno();


        /// <summary>
        /// Reads at most 1024 bytes of the value. A negative result from getxattr gives an empty
        /// string, so callers cannot tell a missing attribute from one that holds an empty value.
        /// </summary>
        public string GetAttribute([NotNull] string filePath, [NotNull] string attributeName)
        {
            var attributeValue = new byte[1024];

            // Position and options are both 0 here, as they are in the setxattr call below.
            var responseLength = getxattr(filePath, Named(attributeName), attributeValue, 1024, 0, 0);

            if (responseLength < 0)
            {
                return string.Empty;
            }

            return System.Text.Encoding.UTF8.GetString(attributeValue, 0, (int)responseLength);
        }

        public bool SetAttribute([NotNull] string filePath, [NotNull] string attributeName, [NotNull] string attributeValue)
        {
            // The size is the UTF-8 byte count, not the character count. For example, "é" is one
            // character but is written as 2 bytes.
            var size = (ulong)System.Text.Encoding.UTF8.GetByteCount(attributeValue);
            var val = System.Text.Encoding.UTF8.GetBytes(attributeValue);

            var status = setxattr(filePath, Named(attributeName), val, size, 0, 0);
            // Succeeds only when setxattr returns exactly 0.
            return status == 0;
        }

        public bool RemoveAttribute([NotNull] string filePath, [NotNull] string attributeName)
        {
            // Returns true only when removexattr returns 0. Any other result, such as for a name
            // that is not set, gives false.
            return removexattr(filePath, Named(attributeName)) == 0;
        }

        // Linux keeps a program's own attributes in the "user." namespace; macOS takes any name.
        private static string Named(string attributeName) => OperatingSystem.IsLinux() ? "user." + attributeName : attributeName;
    }
}
