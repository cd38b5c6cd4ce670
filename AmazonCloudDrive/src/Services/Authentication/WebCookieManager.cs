/*
 * Fetches web sign-in cookies from an auth service using the current refresh token, copies them
 * into the app-wide NSHttpCookieStorage, and can also clear that storage. GetAuthCookies is the
 * source of the cookies, and it turns every failure after the service call into an empty sequence.
 * SetWebsiteAuthCookies converts each returned cookie through System.Net.Cookie into an
 * NSHttpCookie. Both public cookie methods report their outcome as a bool instead of throwing, and
 * log either success or the caught exception.
 */
using Amazon.Auth.Map;
using Amazon.Auth.Map.Services;
using Amazon.Auth.Map.Services.Panda;
using Foundation;
using JetBrains.Annotations;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.Authentication
{
    public class WebCookieManager : IWebCookieManager
    {
        private readonly ITokenProvider _tokenProvider;
        private readonly IPandaService _pandaService;

        public async Task<bool> SetWebsiteAuthCookies(string url, object cookieManager = null)
        {
            // Only url is validated. In the shown code it is used only in the failure log message.
            if (url == null)
            {
                throw new ArgumentNullException("url", "[NullGuard] url is null.");
            }

            try
            {
                // An empty sequence is not a failure here: the loop sets nothing and the method
                // still returns true. Any exception from GetAuthCookies, including one from the
                // service call itself, lands in the catch below and yields false.
                var cookies = await GetAuthCookies().ConfigureAwait(false);
                foreach (var cookie in cookies)
                {
                    // Each field is copied into a System.Net.Cookie so that the NSHttpCookie
                    // constructor receives a standard cookie.
                    NSHttpCookieStorage.SharedStorage.SetCookie(new NSHttpCookie(
                                 new Cookie
                                 {
                                     Name = cookie.Name,
                                     Domain = cookie.Domain,
                                     Path = cookie.Path,
                                     Value = cookie.Value,
                                     HttpOnly = cookie.HttpOnly,
                                     Secure = cookie.Secure,
                                     Expires = cookie.Expires
                                 }));
                }
                App.Logger.Information("Success setting the cookies to cookieStorage");
                return true;
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex, $"Failed to set the cookies for: '{url}'");
                return false;
            }
        }

        public async Task<bool> DeleteAllCookies(object cookieManager = null)
        {
            try
            {
                // This removes every cookie in the shared store, not only the ones set by
                // SetWebsiteAuthCookies. The list is read first and then deleted entry by entry.
                var cookies = NSHttpCookieStorage.SharedStorage.Cookies;
                foreach (NSHttpCookie cookie in cookies)
                {
                    NSHttpCookieStorage.SharedStorage.DeleteCookie(cookie);
                }
                App.Logger.Information("Success deleting the cookies from storage");
                return true;
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex, $"Failed to delete all cookies");
                return false;
            }
        }

        public WebCookieManager([NotNull] ITokenProvider tokenProvider, [NotNull] IPandaService pandaService)
        {
            if (tokenProvider == null)
            {
                throw new ArgumentNullException("tokenProvider", "[NullGuard] tokenProvider is null.");
            }

            if (pandaService == null)
            {
                throw new ArgumentNullException("pandaService", "[NullGuard] pandaService is null.");
            }

            _tokenProvider = tokenProvider;
            _pandaService = pandaService;
        }

        [NotNull]
        public async Task<IEnumerable<WebsiteCookie>> GetAuthCookies()
        {
            // This call sits outside the try, so an exception from the token provider or the
            // service reaches the caller instead of becoming an empty result.
            var response = await _pandaService.GetAuthCookiesAsync(_tokenProvider.GetRefreshToken()).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                App.Logger.Error("[WebCookieManager] Failed to get cookies from auth map with status code = {0}", response.StatusCode);
                return Enumerable.Empty<WebsiteCookie>();
            }

            try
            {
                // If any link of this chain is null, or cookies itself is null so that Any throws,
                // the catch returns an empty sequence. The method therefore never returns null, as
                // its NotNull mark states.
                var cookies = response.response.tokens.cookies;
                // An empty list is only logged; it is still returned as is.
                if (!cookies.Any())
                {
                    App.Logger.Error("[WebCookieManager] No cookies from auth map response");
                }

                return cookies;
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex, "[WebCookieManager] Exception to read cookies from auth map response");
                return Enumerable.Empty<WebsiteCookie>();
            }
        }
    }
}
