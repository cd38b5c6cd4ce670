using System;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    /// <summary>
    /// Checks of the manual proxy settings entered in Preferences.
    /// </summary>
    public static class ProxySettingsValidation
    {
        /// <summary>True for a DNS name or an IPv4/IPv6 address.</summary>
        public static bool IsHostNameValid(this string hostName)
        {
            return !string.IsNullOrWhiteSpace(hostName) && Uri.CheckHostName(hostName.Trim()) != UriHostNameType.Unknown;
        }

        /// <summary>True for a TCP port number (1-65535).</summary>
        public static bool IsPortNumberValid(this int portNumber)
        {
            return portNumber > 0 && portNumber <= 65535;
        }
    }
}
