// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): an access token and when it runs out.
using System;

namespace Amazon.Auth.Map
{
    public class AmazonAccessToken
    {
        public AmazonAccessToken()
        {
        }

        public AmazonAccessToken(string value, DateTimeOffset expiration)
        {
            Value = value;
            Expiration = expiration;
        }

        public string Value { get; set; }

        public DateTimeOffset Expiration { get; set; }

        public bool HasValue => !string.IsNullOrEmpty(Value);

        public bool IsExpired => Expiration <= DateTimeOffset.Now;
    }
}
