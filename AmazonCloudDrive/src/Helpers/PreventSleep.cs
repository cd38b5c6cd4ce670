using System;
using System.Threading;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Keeps the computer from idle sleep while a transfer runs, until disposed. Holds nest: the
    /// computer may sleep again once the last one is released. (The OS power assertion has no
    /// stand-in here, so a hold is only counted and logged.)
    /// </summary>
    public sealed class PreventSleep : IDisposable
    {
        private static int _holds;
        private readonly string _reason;
        private int _released;

        public PreventSleep(string reason)
        {
            _reason = reason;
            var holds = Interlocked.Increment(ref _holds);
            App.Logger.Debug("Preventing sleep: {reason} ({holds} held)", _reason, holds);
        }

        public void Dispose()
        {
            if (Interlocked.Exchange(ref _released, 1) == 0)
            {
                var holds = Interlocked.Decrement(ref _holds);
                App.Logger.Debug("Allowing sleep: {reason} ({holds} held)", _reason, holds);
            }
        }
    }
}
