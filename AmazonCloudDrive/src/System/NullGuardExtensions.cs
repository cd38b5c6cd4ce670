namespace System
{
    /// <summary>
    /// The NullGuard weaver's checks, by name (the events' messages name the one for a null return
    /// value).
    /// </summary>
    public static class NullGuardExtensions
    {
        /// <summary>
        /// Returns the value, or throws as a method that must not return null.
        /// </summary>
        public static T ReturnValueIsNull<T>(this T value, string method) where T : class
        {
            return value ?? throw new InvalidOperationException($"[NullGuard] Return value of method '{method}' is null.");
        }
    }
}
