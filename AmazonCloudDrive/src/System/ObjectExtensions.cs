using System.Runtime.CompilerServices;

namespace System
{
    /// <summary>
    /// Argument checks written as extensions of the value checked.
    /// </summary>
    public static class ObjectExtensions
    {
        /// <summary>
        /// Throws ArgumentNullException naming the argument when the value is null; else returns it.
        /// </summary>
        public static T ThrowIfNull<T>(this T value, string name)
        {
            if (value == null) throw new ArgumentNullException(name);
            return value;
        }

        /// <summary>
        /// The name the constructors of the windows' classes use for ThrowIfNull.
        /// </summary>
        public static T ArgNotNull<T>(this T value, string name) => ThrowIfNull(value, name);

        public static void ThrowArgumentNullExceptionIfNull<T>(this T value, string name)
        {
            if (value == null) throw new ArgumentNullException(name);
        }
    }
}
