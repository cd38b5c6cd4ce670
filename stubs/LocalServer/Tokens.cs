// Sign-in stand-in's memory: the tokens it handed out, each with its account and the device
// registration (the first refresh token) it belongs to (DATA/auth/tokens.txt, "token account registration").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Http;

namespace LocalServer
{
    public sealed class Tokens
    {
        /// <summary>Who is signed in when the caller names nobody (any account is accepted).</summary>
        public const string DefaultAccount = "customer@example.com";

        private readonly string _file;
        private readonly Dictionary<string, (string Account, string Registration)> _known = new();

        public Tokens(string dataDir)
        {
            var dir = Path.Combine(dataDir, "auth");
            Directory.CreateDirectory(dir);
            _file = Path.Combine(dir, "tokens.txt");
            if(File.Exists(_file))
            {
                foreach(var parts in File.ReadAllLines(_file).Select(l => l.Split(' ')))
                {
                    if(parts[0] == "-")
                        Remove(parts[1]);
                    else
                        _known[parts[0]] = (parts.Length > 1 ? parts[1] : DefaultAccount, parts.Length > 2 ? parts[2] : parts[0]);
                }
            }
        }

        /// <summary>A new token for the account, in the given registration (null: a new one, named by this token).</summary>
        public string Issue(string prefix, string account = DefaultAccount, string registration = null)
        {
            var token = prefix + Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(24));
            account = string.IsNullOrWhiteSpace(account) ? DefaultAccount : account.Trim().Replace(' ', '+');
            lock(_known)
            {
                _known[token] = (account, registration ?? token);
                File.AppendAllLines(_file, new[] { $"{token} {account} {registration ?? token}" });
            }
            return token;
        }

        /// <summary>The account and registration of a token handed out here, or null.</summary>
        public (string Account, string Registration)? Find(string token)
        {
            lock(_known)
            {
                return token != null && _known.TryGetValue(token, out var entry) ? entry : null;
            }
        }

        /// <summary>Forgets every token of a registration (the device signed out).</summary>
        public void Forget(string registration)
        {
            lock(_known)
            {
                Remove(registration);
                File.AppendAllLines(_file, new[] { "- " + registration });
            }
        }

        private void Remove(string registration)
        {
            foreach(var token in _known.Where(e => e.Value.Registration == registration).Select(e => e.Key).ToList())
                _known.Remove(token);
        }

        /// <summary>The token a request carries, as "Authorization: Bearer T" or as the cloud
        /// client's "x-amz-access-token: T".</summary>
        public static string Of(HttpRequest request)
        {
            string token = request.Headers["x-amz-access-token"];
            string auth = request.Headers.Authorization;
            if(string.IsNullOrEmpty(token) && auth?.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) == true)
            {
                token = auth[7..].Trim();
            }
            return token;
        }

        /// <summary>True when the request carries a token handed out here.</summary>
        public bool Allows(HttpRequest request) => Find(Of(request)) != null;
    }
}
