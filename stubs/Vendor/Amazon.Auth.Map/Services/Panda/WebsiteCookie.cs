// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): a web-site sign-in cookie.
namespace Amazon.Auth.Map.Services.Panda
{
    public class WebsiteCookie
    {
        public string Name { get; set; }

        public string Value { get; set; }

        public string Path { get; set; }

        public string Domain { get; set; }

        public bool HttpOnly { get; set; }

        public bool Secure { get; set; }

        public System.DateTime Expires { get; set; }
    }
}
