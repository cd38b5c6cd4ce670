// Stand-in for the maker's sign-in library Amazon.Auth.Map (not to be had): calls the device-registration service over HTTP. With CLOUDDRIVE_LOCAL_SERVER set, every token call
// goes to $CLOUDDRIVE_LOCAL_SERVER/auth/token (any account is signed in there) and the other calls to $CLOUDDRIVE_LOCAL_SERVER/HOST/PATH.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Newtonsoft.Json;

namespace Amazon.Auth.Map.Services.Panda
{
    public class PandaService : IPandaService
    {
        private static readonly HttpClient Client = new HttpClient();
        private readonly IPandaSettings _settings;
        private readonly IAppInfo _appInfo;

        public PandaService(IPandaSettings settings, IAppInfo appInfo)
        {
            _settings = settings;
            _appInfo = appInfo;
        }

        public Task<PandaRegisterDeviceResponse> RegisterDeviceAsync(string email, string password) =>
            Token<PandaRegisterDeviceResponse>(new() { ["grant_type"] = "password", ["username"] = email, ["password"] = password });

        public Task<PandaRegisterDeviceResponse> RegisterDeviceAsync(AmazonAccessToken accessToken) =>
            Token<PandaRegisterDeviceResponse>(new() { ["grant_type"] = "access_token", ["access_token"] = accessToken.Value });

        public Task<PandaRegisterDeviceResponse> RegisterDeviceAsync(CodePair codepair) =>
            Token<PandaRegisterDeviceResponse>(new() { ["grant_type"] = "device_code", ["public_code"] = codepair.public_code, ["private_code"] = codepair.private_code });

        public Task<PandaRegisterDeviceResponse> RegisterWithAuthorizationToken(string clientId, string codeVerifier, string authorizationCode) =>
            Token<PandaRegisterDeviceResponse>(new() { ["grant_type"] = "authorization_code", ["client_id"] = clientId, ["code_verifier"] = codeVerifier, ["code"] = authorizationCode });

        public Task<PandaRefreshAccessTokenResponse> RefreshAccessTokenAsync(AmazonRefreshToken refreshToken) =>
            Token<PandaRefreshAccessTokenResponse>(new() { ["grant_type"] = "refresh_token", ["refresh_token"] = refreshToken.Value });

        public Task<PandaRefreshAccessTokenResponse> GetScopedAccessTokenAsync(AmazonRefreshToken refreshToken, string clientId, string[] scopes = null) =>
            Token<PandaRefreshAccessTokenResponse>(new() { ["grant_type"] = "refresh_token", ["refresh_token"] = refreshToken.Value, ["client_id"] = clientId, ["scope"] = string.Join(" ", scopes ?? Array.Empty<string>()) });

        public Task<PandaDeregisterDeviceResponse> DeregisterDeviceAsync(AmazonAccessToken accessToken) =>
            Send<PandaDeregisterDeviceResponse>(HttpMethod.Post, "/auth/deregister", accessToken.Value, new());

        public Task<PandaWebsiteCookiesResponse> GetAuthCookiesAsync(AmazonRefreshToken refreshToken) =>
            Send<PandaWebsiteCookiesResponse>(HttpMethod.Post, "/ap/exchangetoken/cookies", null, new() { ["source_token"] = refreshToken.Value, ["requested_token_type"] = "auth_cookies" });

        public Task<PandaGetUserProfileResponse> GetUserProfileAsync(AmazonAccessToken accessToken) =>
            Send<PandaGetUserProfileResponse>(HttpMethod.Get, "/user/profile", accessToken.Value, null);

        public Task<PandaCreateCodePairResponse> CreateCodePairAsync(string codeLength, string codeDuration) =>
            Send<PandaCreateCodePairResponse>(HttpMethod.Post, "/auth/create/codepair", null, new() { ["code_length"] = codeLength, ["code_duration"] = codeDuration });

        private Task<T> Token<T>(Dictionary<string, string> form) where T : PandaHttpResponse, new()
        {
            if (_appInfo.RegisterDeviceNameWithPanda)
            {
                form["device_name"] = _appInfo.DeviceName;
            }
            var server = Environment.GetEnvironmentVariable("CLOUDDRIVE_LOCAL_SERVER");
            var url = string.IsNullOrEmpty(server) ? _settings.BaseUrl.TrimEnd('/') + "/auth/token" : server.TrimEnd('/') + "/auth/token";
            return Call<T>(new HttpRequestMessage(HttpMethod.Post, url) { Content = new FormUrlEncodedContent(form) });
        }

        private Task<T> Send<T>(HttpMethod method, string path, string bearer, Dictionary<string, string> form) where T : PandaHttpResponse, new()
        {
            var request = new HttpRequestMessage(method, Url(path));
            if (bearer != null)
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearer);
            if (form != null)
                request.Content = new FormUrlEncodedContent(form);
            return Call<T>(request);
        }

        private string Url(string path)
        {
            var server = Environment.GetEnvironmentVariable("CLOUDDRIVE_LOCAL_SERVER");
            var baseUri = new Uri(_settings.BaseUrl);
            return string.IsNullOrEmpty(server) ? new Uri(baseUri, path).ToString() : server.TrimEnd('/') + "/" + baseUri.Authority + path;
        }

        private static async Task<T> Call<T>(HttpRequestMessage request) where T : PandaHttpResponse, new()
        {
            try
            {
                using var response = await Client.SendAsync(request).ConfigureAwait(false);
                var body = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                T result;
                try
                {
                    result = string.IsNullOrWhiteSpace(body) ? new T() : JsonConvert.DeserializeObject<T>(body) ?? new T();
                }
                catch (JsonException)
                {
                    result = new T { ErrorDetails = body };
                }

                result.StatusCode = response.StatusCode;
                return result;
            }
            catch (HttpRequestException e)
            {
                // The retry policy treats 702 as a network failure worth retrying.
                return new T { StatusCode = (HttpStatusCode)702, Error = e.Message, ErrorType = "NETWORK_ERROR" };
            }
        }
    }
}
