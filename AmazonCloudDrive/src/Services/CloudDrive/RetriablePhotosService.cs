/*
 * Decorates a PhotosService so that account features, collage narrative creation and subscription
 * lookup each run through the Retriable wrapper of RetriableCloudDriveServiceBase. They gain its
 * back-off, network-wait and max-retry handling, while the wrapped instance still performs the
 * actual request.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using Amazon.Auth.Map;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.Services.Photos.Model;
using Serilog;
using ILogger = Serilog.ILogger;

namespace Amazon.CloudDrive.Services.CloudDrive
{
    [ExcludeFromCodeCoverage]
    public sealed class RetriablePhotosService : RetriableCloudDriveServiceBase, IPhotosService
    {
        private readonly PhotosService _base;

        public RetriablePhotosService(PhotosService @base,
            IAppSettings appSettings,
            ILogger logger,
            INetworkDetector network,
            IAppStatus appStatus)
            : base(appSettings, logger, network, appStatus)
        {
            // The base constructor has already run and rejected a null appSettings or network by
            // this point. @base is checked only here.
            if (@base == null)
            {
                throw new ArgumentNullException(nameof(@base));
            }

            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings));
            }

            if (logger == null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            if (network == null)
            {
                throw new ArgumentNullException(nameof(network));
            }

            if (appStatus == null)
            {
                throw new ArgumentNullException(nameof(appStatus));
            }

            _base = @base;
        }

        public Task<AmazonHttpResponse<AccountFeaturesResponse>> GetAccountFeatures()
        {
            // A lambda is passed instead of a started task, so each invocation issues a new
            // request to the wrapped service. A null task from Retriable becomes
            // InvalidOperationException.
            return Retriable(() => _base.GetAccountFeatures()) ??
                   throw new InvalidOperationException();
        }

        public Task<AmazonHttpResponse<CollageNarrativeResponse>> CreateCollageNarrative(params string[] nodeIds)
        {
            // The array is checked before the lambda captures it, so a null argument fails at once
            // instead of inside a retry attempt.
            if (nodeIds == null) throw new ArgumentNullException(nameof(nodeIds));
            return Retriable(() => _base.CreateCollageNarrative(nodeIds)) ??
                   throw new InvalidOperationException();
        }

        public Task<AmazonHttpResponse<GetSubscriptionResponse>> GetSubscription()
        {
            return Retriable(() => _base.GetSubscription()) ??
                   throw new InvalidOperationException();
        }
    }
}
