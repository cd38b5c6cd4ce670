namespace System
{
    /// <summary>
    /// Checks of the proxy host and port typed into the preferences.
    /// </summary>
    public static class ProxyAddressExtensions
    {
        /// <summary>
        /// A DNS name or an IPv4/IPv6 address.
        /// </summary>
        public static bool IsHostNameValid(this string host)
        {
            return !string.IsNullOrWhiteSpace(host) && Uri.CheckHostName(host.Trim()) != UriHostNameType.Unknown;
        }

        /// <summary>
        /// A TCP port a proxy can listen on: 1 to 65535.
        /// </summary>
        public static bool IsPortNumberValid(this int port)
        {
            return port >= 1 && port <= Net.IPEndPoint.MaxPort;
        }
    }
}
