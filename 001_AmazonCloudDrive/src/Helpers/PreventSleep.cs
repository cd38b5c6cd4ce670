using System;
using System.Diagnostics;

namespace Amazon.CloudDrive.Helpers
{
    /// <summary>
    /// Keeps the machine from idle sleep while a transfer runs, until disposed. On the Mac this is
    /// the system's caffeinate tool holding the assertion for this process; elsewhere nothing is
    /// held.
    /// </summary>
    public sealed class PreventSleep : IDisposable
    {
        private readonly Process _caffeinate;

        public PreventSleep(string reason)
        {
            if (!OperatingSystem.IsMacOS())
            {
                return;
            }

            try
            {
                _caffeinate = Process.Start(new ProcessStartInfo("caffeinate", $"-i -w {System.Environment.ProcessId}") { UseShellExecute = false });
                App.Logger.Debug("Preventing idle sleep: {Reason}", reason);
            }
            catch (Exception e)
            {
                App.Logger.Warning(e, "Could not prevent idle sleep: {Reason}", reason);
            }
        }

        public void Dispose()
        {
            if (_caffeinate == null)
            {
                return;
            }

            try
            {
                if (!_caffeinate.HasExited)
                {
                    _caffeinate.Kill();
                }
            }
            catch (InvalidOperationException)
            {
                // It ended on its own meanwhile.
            }
            _caffeinate.Dispose();
        }
    }
}
