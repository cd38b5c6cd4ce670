using System;

namespace Amazon.CloudDrive.UI.DriveWindow
{
    public static class NullCheckExtensions
    {
        public static bool IsNull<T>(this T value) where T : class => value == null;

        /// <summary>The value itself; null throws <see cref="ArgumentNullException"/> naming it.</summary>
        public static T IfNull<T>(this T value, string name) where T : class
            => value ?? throw new ArgumentNullException(name);
    }
}
