// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): a public/private code pair for signing in on another device.
namespace Amazon.Auth.Map.Services.Panda
{
    public class CodePair
    {
        public string public_code { get; set; }

        public string private_code { get; set; }
    }
}
