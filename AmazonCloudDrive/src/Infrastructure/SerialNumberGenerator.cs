namespace Amazon.CloudDrive.Infrastructure
{
    using System;
    using System.IO;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// The device serial number the app reports: the machine's id (/etc/machine-id, as the Mac's
    /// hardware serial), or when there is none a hash of the machine's name; the same on every run.
    /// </summary>
    public static class SerialNumberGenerator
    {
        private static readonly string[] MachineIdFiles = { "/etc/machine-id", "/var/lib/dbus/machine-id" };

        public static string GetSerialNumber()
        {
            foreach (var file in MachineIdFiles)
            {
                try
                {
                    if (File.Exists(file))
                    {
                        var id = File.ReadAllText(file).Trim();
                        if (id.Length > 0) return id.ToUpperInvariant();
                    }
                }
                catch (Exception)
                {
                    // Unreadable: try the next source.
                }
            }

            var hash = SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName));
            return Convert.ToHexString(hash, 0, 16);
        }
    }
}
