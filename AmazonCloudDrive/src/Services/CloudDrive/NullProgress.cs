using System;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    /// <summary>
    /// A progress listener that ignores every report, for transfers nobody watches.
    /// </summary>
    public sealed class NullProgress<T> : IProgress<T>
    {
        public static readonly NullProgress<T> Instance = new NullProgress<T>();

        private NullProgress()
        {
        }

        public void Report(T value)
        {
        }
    }
}
