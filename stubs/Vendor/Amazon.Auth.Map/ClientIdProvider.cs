// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): a client id that stays the same on this machine.
using System;
using System.Security.Cryptography;
using System.Text;

namespace Amazon.Auth.Map
{
    public class ClientIdProvider : IClientIdProvider
    {
        public string ClientId { get; } = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName))).ToLowerInvariant();
    }
}
