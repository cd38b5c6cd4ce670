// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): keeps the tokens in files of the app's storage folder readable by this user only (no encryption here).
using System;
using System.Globalization;
using System.IO;

namespace Amazon.Auth.Map
{
    public class EncryptedFileTokenProvider : ITokenProvider
    {
        private readonly string _refreshTokenPath;
        private readonly string _accessTokenPath;
        private readonly object _lock = new object();

        public EncryptedFileTokenProvider(IAppInfo appInfo)
        {
            _refreshTokenPath = Path.Combine(appInfo.LocalStoragePath, "amzp-rt");
            _accessTokenPath = Path.Combine(appInfo.LocalStoragePath, "amzp-at");
        }

        public AmazonAccessToken GetAccessToken()
        {
            lock (_lock)
            {
                if (!File.Exists(_accessTokenPath))
                    return new AmazonAccessToken();
                var lines = File.ReadAllLines(_accessTokenPath);
                return lines.Length < 2
                    ? new AmazonAccessToken()
                    : new AmazonAccessToken(lines[0], DateTimeOffset.Parse(lines[1], CultureInfo.InvariantCulture));
            }
        }

        public AmazonRefreshToken GetRefreshToken()
        {
            lock (_lock)
            {
                return new AmazonRefreshToken(File.Exists(_refreshTokenPath) ? File.ReadAllText(_refreshTokenPath) : null);
            }
        }

        public void StoreTokens(AmazonAccessToken accessToken, AmazonRefreshToken refreshToken)
        {
            lock (_lock)
            {
                Directory.CreateDirectory(Path.GetDirectoryName(_accessTokenPath));
                Write(_accessTokenPath, accessToken.Value + "\n" + accessToken.Expiration.ToString("o", CultureInfo.InvariantCulture));
                // The refresh token's file changes only when the token does (the app watches it).
                if (refreshToken != null && refreshToken.HasValue && (!File.Exists(_refreshTokenPath) || File.ReadAllText(_refreshTokenPath) != refreshToken.Value))
                    Write(_refreshTokenPath, refreshToken.Value);
            }
        }

        public void RemoveStoredTokens()
        {
            lock (_lock)
            {
                File.Delete(_accessTokenPath);
                File.Delete(_refreshTokenPath);
            }
        }

        private static void Write(string path, string text)
        {
            File.WriteAllText(path, text);
            if (!OperatingSystem.IsWindows())
                File.SetUnixFileMode(path, UnixFileMode.UserRead | UnixFileMode.UserWrite);
        }
    }
}
