using System;

namespace Amazon.CloudDrive.UI
{
    public static class AssertExtensions
    {
        /// <summary>
        /// Throws <see cref="ArgumentNullException"/> naming the parameter when the value is null.
        /// </summary>
        public static void AssertNotNull<T>(this T value, string name) where T : class
        {
            if (value == null)
            {
                throw new ArgumentNullException(name);
            }
        }
    }
}
