using System;
using System.Runtime.CompilerServices;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// Argument checks: a null argument throws <see cref="ArgumentNullException"/> naming it.
    /// </summary>
    public static class Guard
    {
        public static T NotNull<T>(T value, string name) where T : class
        {
            // Returns the value so the check can sit inside an assignment.
            return value ?? throw new ArgumentNullException(name);
        }

        public static T ArgumentNotNull<T>(T value, string name) where T : class
        {
            return value ?? throw new ArgumentNullException(name);
        }

        /// <summary>
        /// The compiler fills name with the argument's text: Guard.AgainstNull(settings) reports
        /// "settings". An explicit name overrides it.
        /// </summary>
        public static T AgainstNull<T>(T value, [CallerArgumentExpression("value")] string name = null) where T : class
        {
            return value ?? throw new ArgumentNullException(name);
        }
    }
}
