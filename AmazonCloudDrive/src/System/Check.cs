namespace System
{
    /// <summary>
    /// Argument checks of the constructors.
    /// </summary>
    public static class Check
    {
        public static void NotNull<T>(T value, string name)
        {
            if (value == null) throw new ArgumentNullException(name);
        }
    }
}
