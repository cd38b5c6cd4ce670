using System;
using System.Runtime.CompilerServices;

namespace Amazon.CloudDrive.Diagnostics
{
    /// <summary>
    /// The argument checks the diagnostics classes call as NullGuard.NotNull(x), throwing as the
    /// NullGuard weaver's checks do elsewhere in the app.
    /// </summary>
    internal static class NullGuard
    {
        public static void NotNull<T>(T value, [CallerArgumentExpression(nameof(value))] string name = null)
        {
            if (value is null)
            {
                throw new ArgumentNullException(name, $"[NullGuard] {name} is null.");
            }
        }
    }
}
