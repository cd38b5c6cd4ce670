using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.Cognito.Models;
using Newtonsoft.Json;
using System.Net.Http;
using System.Text;
using System.Diagnostics.CodeAnalysis;

namespace Amazon.CloudDrive.Services.Cognito
{
    /// <summary>
    /// Provides HttpClient-based communication with the Amazon Cognito Identity service
    /// to obtain temporary identities and credentials.
    /// </summary>
    public class CognitoIdentityService : ICognitoIdentityService, IDisposable
    {
        /// <summary>
        /// This instance owns the client and disposes it in Dispose, so the caller must not share
        /// it.
        /// </summary>
        private readonly HttpClient _client;
        private bool _disposed;
        private static readonly JsonSerializerSettings SerializerSettings = CreateSerializerSettings();

        private const string TargetHeaderName = "X-Amz-Target";
        private const string AmazonJsonContentType = "application/x-amz-json-1.1";
        /// <summary>
        /// All requests go to this single regional endpoint, whatever region the pool or identity
        /// ID names.
        /// </summary>
        private const string USEastEndpoint = "https://cognito-identity.us-east-1.amazonaws.com";

        /// <summary>
        /// Creates a new instance of <see cref="CognitoIdentityService"/>.
        /// </summary>
        /// <param name="client">The HttpClient used for sending requests.</param>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="client"/> is null.</exception>
        public CognitoIdentityService(HttpClient client)
        {
            _client = client ?? throw new ArgumentNullException(nameof(client));
        }

        /// <summary>
        /// Gets a unique Cognito identity ID for the given identity pool ID,
        /// which can be used to retrieve AWS credentials.
        /// </summary>
        /// <param name="request">The request specifying the identity pool ID and optional logins.</param>
        /// <returns>A task containing the GetId response with the Cognito identity ID.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="request"/> is null.</exception>
        /// <exception cref="ArgumentException">Thrown if IdentityPoolId is null or empty.</exception>
        /// <exception cref="ObjectDisposedException">Thrown if the service has been disposed.</exception>
        public Task<GetIdResponse> GetIdAsync(GetIdRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            // The dispose check comes after the null check, so a null request throws
            // ArgumentNullException even after disposal.
            ThrowIfDisposed();

            Require.IsNotNullOrEmpty(request.IdentityPoolId, nameof(request.IdentityPoolId));

            return SendAsync<GetIdRequest, GetIdResponse>(request);
        }

        /// <summary>
        /// Gets AWS credentials (AccessKeyId, SecretAccessKey, SessionToken) for the given Cognito identity ID.
        /// </summary>
        /// <param name="request">The request specifying the identity ID and optional logins/role ARN.</param>
        /// <returns>A task containing the GetCredentialsForIdentity response with AWS credentials.</returns>
        /// <exception cref="ArgumentNullException">Thrown if <paramref name="request"/> is null.</exception>
        /// <exception cref="ArgumentException">Thrown if IdentityId is null or empty.</exception>
        /// <exception cref="ObjectDisposedException">Thrown if the service has been disposed.</exception>
        public Task<GetCredentialsForIdentityResponse> GetCredentialsForIdentityAsync(GetCredentialsForIdentityRequest request)
        {
            if (request == null) throw new ArgumentNullException(nameof(request));
            ThrowIfDisposed();

            Require.IsNotNullOrEmpty(request.IdentityId, nameof(request.IdentityId));

            return SendAsync<GetCredentialsForIdentityRequest, GetCredentialsForIdentityResponse>(request);
        }

        private async Task<TResponse> SendAsync<TRequest, TResponse>(TRequest request)
            where TRequest : CognitoIdentityRequest
            where TResponse : CognitoIdentityResponse, new()
        {
            var message = CreateRequest(request);
            // A non-success status does not throw; it comes back as a response with Error set.
            var response = await _client.SendAsync(message).ConfigureAwait(false);

            return await CognitoIdentityResponse.ParseAsync<TResponse>(response).ConfigureAwait(false);
        }

        private static HttpRequestMessage CreateRequest(CognitoIdentityRequest request)
        {
            // The default resolver keeps the property names as written, which is the casing this
            // JSON protocol uses.
            var requestJson = JsonConvert.SerializeObject(request, SerializerSettings);
            var content = new StringContent(requestJson, Encoding.UTF8, AmazonJsonContentType);
            var message = new HttpRequestMessage(HttpMethod.Post, USEastEndpoint);

            // The target header names the API operation, since every operation posts to the same
            // URL.
            message.Headers.Add(TargetHeaderName, request.Target);
            message.Content = content;

            return message;
        }

        private static JsonSerializerSettings CreateSerializerSettings()
        {
            return new JsonSerializerSettings()
            {
                ContractResolver = new Newtonsoft.Json.Serialization.DefaultContractResolver(),
            };
        }

        /// <summary>
        /// Releases the HTTP client resource used by this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!_disposed)
            {
                // The guard makes a second Dispose do nothing.
                if (disposing)
                    _client?.Dispose();

                _disposed = true;
            }
        }

        private void ThrowIfDisposed()
        {
            if (_disposed)
                throw new ObjectDisposedException(nameof(CognitoIdentityService));
        }
    }
}

namespace Amazon.CloudDrive.Services.Cognito.Models
{
    #region GetId Models

    /// <summary>
    /// Input for the GetId API. This is the first step in calling Cognito Identity
    /// to obtain AWS credentials.
    /// </summary>
    /// <see cref="http://docs.aws.amazon.com/cognitoidentity/latest/APIReference/API_GetId.html"/>
    public class GetIdRequest : CognitoIdentityRequest
    {
        /// <summary>Gets or sets a standard AWS account ID (12 digits).</summary>
        public string AccountId { get; set; }

        /// <summary>Gets or sets an identity pool ID in the format REGION:GUID.</summary>
        public string IdentityPoolId { get; set; }

        /// <summary>
        /// Gets or sets a set of optional name-value pairs that map provider names to
        /// provider tokens such as the OAuth access/ID tokens.
        /// </summary>
        public Dictionary<string, string> Logins { get; set; }

        /// <summary>
        /// The target tells the service this is GetId, as both operations share one endpoint.
        /// </summary>
        public override string Target => "AWSCognitoIdentityService.GetId";
    }

    /// <summary>
    /// Returned by GetId. Contains a unique identifier for the user obtained from Cognito.
    /// </summary>
    public class GetIdResponse : CognitoIdentityResponse
    {
        /// <summary>Gets or sets the unique identifier for the user obtained from Cognito Identity.</summary>
        public string IdentityId { get; set; }
    }

    #endregion

    #region GetCredentialsForIdentity Models

    /// <summary>
    /// Input for GetCredentialsForIdentity API. This is the second step in calling
    /// Cognito Identity to get the credentials to call other AWS services.
    /// </summary>
    /// <see cref="http://docs.aws.amazon.com/cognitoidentity/latest/APIReference/API_GetCredentialsForIdentity.html"/>
    public class GetCredentialsForIdentityRequest : CognitoIdentityRequest
    {
        /// <summary>
        /// Gets or sets Amazon Resource Name (ARN) of the role to be assumed when multiple
        /// roles were received in the token from the identity provider.
        /// </summary>
        public string CustomRoleArn { get; set; }

        /// <summary>
        /// Gets or sets a unique identifier in the format REGION:GUID.
        /// </summary>
        public string IdentityId { get; set; }

        /// <summary>
        /// Gets or sets a set of optional name-value pairs that map provider names to
        /// provider tokens.
        /// </summary>
        /// <remarks>
        /// Eg: <code>[( "graph.facebook.com": "FBTOKEN" ), ( "api.twitter.com", "TWTOKEN" ), ( "www.amazon.com", "AMAZONTOKEN" )]</code>
        /// </remarks>
        public Dictionary<string, string> Logins { get; set; }

        /// <summary>
        /// The target tells the service this is GetCredentialsForIdentity.
        /// </summary>
        public override string Target => "AWSCognitoIdentityService.GetCredentialsForIdentity";
    }

    /// <summary>
    /// Returned by GetCredentialsForIdentity. Contains the credentials for the
    /// given identity.
    /// </summary>
    public class GetCredentialsForIdentityResponse : CognitoIdentityResponse
    {
        /// <summary>Gets or sets the credentials for the provided identity ID.</summary>
        public CognitoIdentityCredentials Credentials { get; set; }

        /// <summary>Gets or sets the unique identifier for the user obtained from Cognito Identity.</summary>
        public string IdentityId { get; set; }
    }

    /// <summary>
    /// The AWS credentials for the provided identity ID.
    /// </summary>
    public class CognitoIdentityCredentials
    {
        /// <summary>
        /// The access key, secret and token together make the temporary credentials, valid until
        /// Expiration.
        /// </summary>
        public string AccessKeyId { get; set; }

        /// <summary>
        /// The Unix timestamp in seconds.
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.UnixDateTimeConverter))]
        public DateTimeOffset Expiration { get; set; }

        public string SecretKey { get; set; }

        public string SessionToken { get; set; }
    }

    #endregion

    #region Base Classes

    /// <summary>
    /// Base class for Cognito Identity API requests.
    /// </summary>
    public abstract class CognitoIdentityRequest
    {
        /// <summary>Gets the X-Amz-Target header value for this request.</summary>
        public abstract string Target { get; }
    }

    /// <summary>
    /// Represents an error returned by the Cognito Identity API.
    /// </summary>
    public class CognitoIdentityError
    {
        /// <summary>
        /// The status code is not in the body; ParseAsync fills it in from the HTTP response.
        /// </summary>
        public int StatusCode { get; set; }

        public string Code { get; set; }
        public string Message { get; set; }
        public string Type { get; set; }
        /// <summary>
        /// The service may send the error type under "__type", so this property receives it as well
        /// as Type.
        /// </summary>
        public string __Type { get; set; }
    }

    /// <summary>
    /// Base class for Cognito Identity API responses.
    /// </summary>
    public abstract class CognitoIdentityResponse
    {
        /// <summary>Gets a value indicating whether the request was successful.</summary>
        public bool IsSuccess => Error == null;

        /// <summary>Gets or sets the error details if the request failed.</summary>
        public CognitoIdentityError Error { get; set; }

        /// <summary>
        /// Parses an HTTP response message into a typed response object.
        /// </summary>
        public static async Task<T> ParseAsync<T>(HttpResponseMessage message)
            where T : CognitoIdentityResponse, new()
        {
            if (message == null) throw new ArgumentNullException(nameof(message));

            // The body is read before the status is checked, since error responses carry details
            // in JSON.
            var json = await message.Content.ReadAsStringAsync().ConfigureAwait(false);

            if (!message.IsSuccessStatusCode)
            {
                var error = JsonConvert.DeserializeObject<CognitoIdentityError>(json) ?? new CognitoIdentityError();
                // If the error body is empty or the JSON literal null, an empty error carries the
                // status code.
                error.StatusCode = (int)message.StatusCode;
                return new T { Error = error };
            }

            // A success body is deserialized as is, so Error stays null and IsSuccess is true.
            return JsonConvert.DeserializeObject<T>(json);
        }
    }

    #endregion
}
