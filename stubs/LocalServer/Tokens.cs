// Sign-in stand-in's memory: the access tokens it handed out (DATA/auth/tokens.txt).
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Http;

namespace LocalServer
{
    public sealed class Tokens
    {
        private readonly string _file;
        private readonly HashSet<string> _known = new();

        public Tokens(string dataDir)
        {
            var dir = Path.Combine(dataDir, "auth");
            Directory.CreateDirectory(dir);
            _file = Path.Combine(dir, "tokens.txt");
            if(File.Exists(_file))
            {
                _known.UnionWith(File.ReadAllLines(_file));
            }
        }

        public string Issue(string prefix)
        {
            var token = prefix + Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(24));
            lock(_known)
            {
                _known.Add(token);
                File.AppendAllLines(_file, new[] { token });
            }
            return token;
        }

        /// <summary>True when the request carries a token handed out here, as
        /// "Authorization: Bearer T" or as the cloud client's "x-amz-access-token: T".</summary>
        public bool Allows(HttpRequest request)
        {
            string token = request.Headers["x-amz-access-token"];
            string auth = request.Headers.Authorization;
            if(string.IsNullOrEmpty(token) && auth?.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) == true)
            {
                token = auth[7..].Trim();
            }
            lock(_known)
            {
                return token != null && _known.Contains(token);
            }
        }
    }
}
