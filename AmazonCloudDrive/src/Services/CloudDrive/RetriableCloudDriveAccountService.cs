/*
 * Implements the account service by forwarding each call to a wrapped CloudDriveAccountService.
 * SetupAccount, GetAccountInfo and GetQuota go through the inherited Retriable helper.
 * GetEndpoints is passed straight to the wrapped service. App settings, logger, network detector
 * and app status are not used in this class; they are handed to the base class, which owns
 * whatever the Retriable helper does with them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.CloudDrive.Model.CloudDriveAccountService;
using NullGuard;
using Serilog;
using GetQuotaResponse = Amazon.CloudDrive.Services.CloudDrive.Model.CloudDriveAccountService.GetQuotaResponse;
using ILogger = Serilog.ILogger;

namespace Amazon.CloudDrive.Services.CloudDrive
{
	[ExcludeFromCodeCoverage]
	public sealed class RetriableCloudDriveAccountService : RetriableCloudDriveAccountServiceBase, ICloudDriveAccountService
	{
		private readonly CloudDriveAccountService _base;

        /// <summary>
        /// Initializes a new instance of the <see cref="RetriableCloudDriveAccountService"/> class.
        /// </summary>
        /// <param name="base">The CloudDriveAccountService.</param>
        /// <param name="appSettings">The app settings.</param>
        /// <param name="logger">The logger.</param>
        /// <param name="network">The network.</param>
        /// <param name="appStatus">The application status.</param>
        /// <exception cref="ArgumentNullException">
        /// Thrown if any argument is <see langword="null" />.
        /// </exception>
        [SuppressMessage("Major Code Smell", "S3236:Caller information arguments should not be provided explicitly", Justification = "DI injects the parameters automatically.")]
		public RetriableCloudDriveAccountService([NotNull] CloudDriveAccountService @base, [NotNull] IAppSettings appSettings, [NotNull] ILogger logger,
			[NotNull] INetworkDetector network, [NotNull] IAppStatus appStatus)
			: base(appSettings, logger, network, appStatus)
        {
			// Only the wrapped service is stored here; the other dependencies belong to the base
			// class constructor.
			_base = @base ?? throw new ArgumentNullException(nameof(@base));
        }

		#region ICloudDriveAccountService Members

		/// <summary>
		/// Bypasses Retriable, and forwards the token unchanged. The default value is a token that
		/// is never cancelled.
		/// </summary>
		public Task<AmazonHttpResponse<GetEndpointsResponse>> GetEndpoints(CancellationToken cancellationToken = new CancellationToken())
		{
			return _base.GetEndpoints(cancellationToken);
		}

		public Task<AmazonHttpResponse> SetupAccount()
		{
			// Passed as a lambda instead of an already-started task, so Retriable decides when the
			// call to the wrapped service begins. GetAccountInfo and GetQuota follow the same
			// pattern.
			return Retriable(() => _base.SetupAccount());
        }

		public Task<AmazonHttpResponse<GetAccountInfoResponse>> GetAccountInfo()
		{
			return Retriable(() => _base.GetAccountInfo());
        }

        public Task<AmazonHttpResponse<GetQuotaResponse>> GetQuota()
		{
			return Retriable(() => _base.GetQuota());
		}

		#endregion
	}
}
