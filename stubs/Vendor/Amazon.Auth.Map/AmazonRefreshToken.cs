// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): the long-lived token that renews access tokens.
namespace Amazon.Auth.Map
{
    public class AmazonRefreshToken
    {
        public AmazonRefreshToken()
        {
        }

        public AmazonRefreshToken(string value)
        {
            Value = value;
        }

        public string Value { get; set; }

        public bool HasValue => !string.IsNullOrEmpty(Value);
    }
}
