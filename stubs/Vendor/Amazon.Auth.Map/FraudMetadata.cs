// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): the fraud-detection cookie, here naming this machine's OS.
using System;
using System.Runtime.InteropServices;
using System.Text;
using Amazon.Auth.Map.Services.Panda;

namespace Amazon.Auth.Map
{
    public class FraudMetadata : IFraudMetadata
    {
        public WebsiteCookie GetCookie() => new WebsiteCookie
        {
            Name = "frc",
            Value = Convert.ToBase64String(Encoding.UTF8.GetBytes(RuntimeInformation.OSDescription)),
            Path = "/ap",
            Domain = string.Empty,
        };
    }
}
