using System;
using System.Net;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Xunit;

namespace AmazonCloudDrive.Tests.Cloud
{
    [Collection(LocalServerFixture.Collection)]
    public class HttpStackTests
    {
        private sealed class PlainRedactor : IUriRedactor
        {
            public string RedactUri(Uri uri) => uri?.GetLeftPart(UriPartial.Path);
        }

        private readonly LocalServerFixture _server;

        public HttpStackTests(LocalServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task EndpointDiscoveryGoesThroughTheAppHandlerChainToTheLocalServer()
        {
            var handler = new AmazonDelegatingHandler<AmazonHttpMessageHandler>(new AmazonHttpMessageHandler(new PlainRedactor()));
            using var client = new AmazonHttpClient(handler) { Timeout = TimeSpan.FromSeconds(10) };
            var request = new HttpRequestMessage(HttpMethod.Get, ServiceUrlProvider.getCloudDriveRouterServiceUrl() + "/account/endpoint");
            request.Headers.Add("x-amz-access-token", await _server.GetTokenAsync());

            using var response = await client.SendAsync(request, CancellationToken.None);

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.StartsWith(_server.BaseUrl + "/drive.example/drive/v1/account/endpoint", response.RequestMessage.RequestUri.ToString());
            Assert.Contains("metadataUrl", await response.Content.ReadAsStringAsync());
        }

        [Fact]
        public async Task RequestWithoutTokenIsRefused()
        {
            var handler = new AmazonDelegatingHandler<AmazonHttpMessageHandler>(new AmazonHttpMessageHandler(new PlainRedactor()));
            using var client = new AmazonHttpClient(handler);

            using var response = await client.SendAsync(new HttpRequestMessage(HttpMethod.Get, "https://drive.example/drive/v1/account/usage"), CancellationToken.None);

            Assert.Equal(HttpStatusCode.Unauthorized, response.StatusCode);
        }

        private sealed class SilentHandler : HttpMessageHandler
        {
            protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
            {
                await Task.Delay(Timeout.Infinite, cancellationToken);
                return new HttpResponseMessage(HttpStatusCode.OK);
            }
        }

        [Fact]
        public async Task TimeoutUnderTheCallersOwnTokenAnswersWithTheRetriableLocalCode()
        {
            using var client = new AmazonHttpClient(new SilentHandler()) { Timeout = TimeSpan.FromMilliseconds(200) };
            using var caller = new CancellationTokenSource();

            using var response = await client.SendAsync(new HttpRequestMessage(HttpMethod.Get, "https://drive.example/drive/v1/account/usage"), caller.Token);

            Assert.Equal((HttpStatusCode)708, response.StatusCode);
        }

        [Fact]
        public void LocalServerSettingRewritesOnlyAbsoluteOutsideAddresses()
        {
            var local = "http://127.0.0.1:5080";
            Assert.Equal("http://127.0.0.1:5080/content.drive.example/cdproxy/nodes?limit=2",
                AmazonHttpMessageHandler.ToLocalServer(new Uri("https://content.drive.example:8443/cdproxy/nodes?limit=2"), local).ToString());
            Assert.Equal("https://drive.example/drive/v1", AmazonHttpMessageHandler.ToLocalServer(new Uri("https://drive.example/drive/v1"), null).ToString());
            Assert.Equal("http://127.0.0.1:5080/auth/token", AmazonHttpMessageHandler.ToLocalServer(new Uri("http://127.0.0.1:5080/auth/token"), local).ToString());
        }

        [Fact]
        public void FailedResponseMapsToAnExceptionCarryingItsFields()
        {
            var ok = new AmazonHttpResponse<string> { StatusCode = HttpStatusCode.Created, Data = "x" };
            var local = new AmazonHttpResponse { StatusCode = (HttpStatusCode)700, Error = "Max Retries Exceeded", ErrorType = "MAX_RETRIES_EXCEEDED" };

            var exception = new AmazonHttpResponseException(local);

            Assert.True(ok.IsSuccessStatusCode);
            Assert.Equal("x", (string)ok);
            Assert.False(local.IsSuccessStatusCode);
            Assert.Equal((HttpStatusCode)700, exception.StatusCode);
            Assert.Equal("MAX_RETRIES_EXCEEDED", exception.ErrorType);
            Assert.False(exception.IsSuccessStatusCode);
            Assert.Contains("Max Retries Exceeded", exception.Message);
        }
    }
}
