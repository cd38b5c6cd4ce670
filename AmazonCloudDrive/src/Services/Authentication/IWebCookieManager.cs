/*
 * Declares async calls to read website auth cookies, set them for a URL, and delete all cookies,
 * each against an optional cookie manager.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.Auth.Map.Services.Panda;

namespace Amazon.CloudDrive.Services.Authentication;

public interface IWebCookieManager
{
    Task<IEnumerable<WebsiteCookie>> GetAuthCookies();

    Task<bool> SetWebsiteAuthCookies(string url, object cookieManager = null);

    Task<bool> DeleteAllCookies(object cookieManager = null);
}
