/*
 * Supplies the values a Minerva client asks for through four interfaces: an access token, fixed
 * child-profile and usage-collection answers, and a customer id. The token comes from the lazily
 * created auth service, but only when the token provider already reports a value. The customer id
 * is read from the shared mutable customer info.
 */
namespace Amazon.CloudDrive.Services
{
    using System;
    using Amazon.Auth.Map;
    using Amazon.Minerva.Compliance;
    using Amazon.Minerva.Transport;
    using JetBrains.Annotations;

    public class MinervaClientConfigurations :
        IOAuthProvider,
        IChildProfileVerifier,
        IUserControlVerifier,
        INonAnonymousCustomerIdProvider
    {
        /// <summary>
        /// Lazy, so the auth service is resolved on its first use in GetAccessToken, not at
        /// construction.
        /// </summary>
        private readonly Lazy<IAuthService> _authService;
        private readonly ITokenProvider _tokenProvider;
        private readonly Mutable<ICustomerInfo> _customerInfo;

        public MinervaClientConfigurations(
            [NotNull] Lazy<IAuthService> authService,
            [NotNull] ITokenProvider tokenProvider,
            [NotNull] Mutable<ICustomerInfo> customerInfo)
        {
            if (authService == null)
            {
                throw new ArgumentNullException("authService", "[NullGuard] authService is null.");
            }
            if (tokenProvider == null)
            {
                throw new ArgumentNullException("tokenProvider", "[NullGuard] tokenProvider is null.");
            }
            if (customerInfo == null)
            {
                throw new ArgumentNullException("customerInfo", "[NullGuard] customerInfo is null.");
            }
            _authService = authService;
            _tokenProvider = tokenProvider;
            _customerInfo = customerInfo;
        }

        [CanBeNull]
        public string GetAccessToken()
        {
            // The provider's result is only a gate: when it has no value no auth call is made, and
            // when it does, the returned token still comes from the auth service.
            if ((_tokenProvider.GetAccessToken()).HasValue)
            {
                try
                {
                    // Result blocks the calling thread until the fetch finishes; any failure,
                    // including the AggregateException wrapping the task's error, is swallowed
                    // below and becomes null.
                    var amazonAccessToken = _authService.Value.GetAccessTokenAsync()
                        .Result;
                    return amazonAccessToken.Value;
                }
                catch (Exception)
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Fixed answer: no profile is ever reported as a child profile.
        /// </summary>
        public bool IsChildProfile()
        {
            return false;
        }

        /// <summary>
        /// Fixed answer: usage collection is always reported as enabled.
        /// </summary>
        public bool IsUsageCollectionEnabled()
        {
            return true;
        }

        public string GetNonAnonymousCustomerId()
        {
            // A null result maps to an empty string, while present info with a null CustomerId
            // throws InvalidOperationException.
            var value = _customerInfo.TryInvoke();
            if (value == null)
            {
                return string.Empty ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Services.MinervaClientConfigurations::GetNonAnonymousCustomerId()' is null.");
            }
            return value.CustomerId ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.String Amazon.CloudDrive.Services.MinervaClientConfigurations::GetNonAnonymousCustomerId()' is null.");
        }
    }
}
