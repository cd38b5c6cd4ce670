namespace Amazon.CloudDrive.Infrastructure
{
    using System.Threading;

    /// <summary>
    /// A lock-free flag on a long field (0 free, 1 taken), for work that must not run twice at once.
    /// </summary>
    public static class Interlock
    {
        public static bool TryLock(ref long lockField)
        {
            return Interlocked.CompareExchange(ref lockField, 1, 0) == 0;
        }

        public static void Unlock(ref long lockField)
        {
            Interlocked.Exchange(ref lockField, 0);
        }

        public static bool IsLocked(ref long lockField)
        {
            return Interlocked.Read(ref lockField) == 1;
        }
    }
}
