/*
 * Runs a full sign-in cycle against the local server fixture. Signing in goes through the
 * ShowingAuthPortal event, whose handler answers with an authorization code taken from the
 * server's sign-in page. The test renews again to get a different access token and uses it on the
 * profile and cookie endpoints. It then signs out and checks that the stored refresh token is gone
 * and that the server refuses the old access token. App supplies every settings, URL, handler and
 * logging interface the services need, with a new storage folder for each instance that the test
 * deletes at the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.Auth.Map.Services.Panda;
using Xunit;

namespace AmazonCloudDrive.Tests.Vendor
{
    // Sign-in (the Amazon.Auth.Map stand-in against the local server), as the login task, the
    // access-token worker, the customer registration task and the sign-out use it.
    [Collection(LocalServerFixture.Collection)]
    public class SignInTests
    {
        private readonly LocalServerFixture _server;

        public SignInTests(LocalServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task SignInRefreshProfileAndSignOut()
        {
            var app = new App();
            var tokens = new EncryptedFileTokenProvider(app);
            var panda = new PandaService(app, app);
            var auth = new AuthService(tokens, panda, app, app);
            // The handler blocks on the async page load because SetHandled takes the result
            // directly; the using declaration unhooks the subscription when the test ends.
            using var login = auth.ShowingAuthPortal.Subscribe(e => e.SetHandled(SignInPageAsync(app).GetAwaiter().GetResult()));

            var signedIn = await auth.RenewAccessTokenAsync();
            Assert.True(signedIn.HasValue);
            // GetAccessTokenAsync must return the same token that the renewal just produced.
            Assert.Equal(signedIn.Value, (await auth.GetAccessTokenAsync()).Value);

            var refreshed = await auth.RenewAccessTokenAsync();
            // A second renewal must yield a new access token, not the cached one.
            Assert.NotEqual(signedIn.Value, refreshed.Value);
            var profile = await panda.GetUserProfileAsync(refreshed);
            Assert.Equal("customer@example.com", profile.email);
            Assert.StartsWith("amzn1.account.", profile.user_id);
            var cookies = await panda.GetAuthCookiesAsync(tokens.GetRefreshToken());
            Assert.Equal(".amazon.com", cookies.response.tokens.cookies[0].Domain);

            await auth.SignOutAsync();
            Assert.False(tokens.GetRefreshToken().HasValue);
            // The old access token now gets 401 from the server, which shows that sign-out revoked
            // it on the server and did not only clear local storage.
            Assert.Equal(HttpStatusCode.Unauthorized, (await panda.GetUserProfileAsync(refreshed)).StatusCode);
            Directory.Delete(app.LocalStoragePath, true);
        }

        // The login window: load the sign-in page, follow its link and hand back the code.
        private async Task<AuthPortalResult> SignInPageAsync(IAuthPortalUrl portal)
        {
            var url = new UrlForAuthCode(portal);
            var page = new Uri(url.FullUrl);
            using var client = new HttpClient();
            var html = await client.GetStringAsync(_server.BaseUrl + "/" + page.Authority + page.PathAndQuery);
            // The first href on the page is taken as the return link; HTML-decoding turns &amp;
            // back into &, so the next regex can stop at the next parameter.
            var link = WebUtility.HtmlDecode(Regex.Match(html, "href=\"([^\"]+)\"").Groups[1].Value);
            // The code is the value of openid.oa2.authorization_code up to the next &,
            // percent-decoded.
            var code = Uri.UnescapeDataString(Regex.Match(link, "openid.oa2.authorization_code=([^&]+)").Groups[1].Value);
            // The client id and code verifier come from the same UrlForAuthCode that built the
            // page URL, so they belong to this sign-in request.
            return new AuthPortalResult(url.ClientId, code, url.CodeVerifier);
        }

        private sealed class App : IAppInfo, IPandaSettings, IAuthPortalUrl, IInvalidRefreshTokenHandler, ILogger
        {
            public string DeviceName => "test-mac";
            public bool RegisterDeviceNameWithPanda => true;
            public string LocalStoragePath { get; } = Path.Combine(Path.GetTempPath(), "signin-" + Guid.NewGuid().ToString("N"));
            public string BaseUrl => "https://api.amazon.com";
            /// <summary>
            /// A one-second back-off cap and zero retries keep a failing call from stalling the
            /// test.
            /// </summary>
            public int PandaServiceMaxBackOffInSeconds => 1;
            public double PandaServiceBackOffFactor => 1;
            public int PandaServiceRetries => 0;
            public int PandaNetworkTimeoutInSeconds => 10;
            /// <summary>
            /// This explicit implementation is separate from the public BaseUrl, because the
            /// sign-in page is on a different host from the API.
            /// </summary>
            string IAuthPortalUrl.BaseUrl => "https://www.example.com/ap/signin?";
            public Dictionary<string, string> Params { get; } = new() { ["openid.return_to"] = "https://www.example.com/ap/maplanding" };
            public string ClientId => "test-client";
            public Task<bool> Handle() => Task.FromResult(true);
            public void WriteLog(string log, Exception ex = null) { }
            public void WritePmetMetric(string counterName, long counterValue) { }
        }
    }
}
