// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): the device-metadata cookie, here the device name the app gives (when it registers its device name).
using System;
using System.Text;
using Amazon.Auth.Map.Services.Panda;
using Newtonsoft.Json;

namespace Amazon.Auth.Map
{
    public class MAPMetadata : IMAPMetadata
    {
        private readonly IAppInfo _appInfo;

        public MAPMetadata(IAppInfo appInfo)
        {
            _appInfo = appInfo;
        }

        public WebsiteCookie GetCookie() => new WebsiteCookie
        {
            Name = "map-md",
            Value = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(new { device_name = _appInfo.RegisterDeviceNameWithPanda ? _appInfo.DeviceName : null, os = Environment.OSVersion.ToString() }))),
            Path = "/ap",
            Domain = string.Empty,
        };
    }
}
