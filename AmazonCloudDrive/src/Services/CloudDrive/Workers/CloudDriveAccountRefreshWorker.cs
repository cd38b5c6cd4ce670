/*
 * Keeps the signed-in account's quota, usage, preferences, avatar and feature flags current by
 * polling cloud services and writing the results into the shared account info object and customer
 * settings. Start launches one refresh at once on the thread pool and registers a timer whose
 * interval comes from a function over the app setting. Stop disposes that registration. Each
 * refresh runs the quota, preferences, features and usage updates concurrently, and a boolean flag
 * makes overlapping timer ticks or a manual UpdateAccountInfo call return early while one is in
 * flight. Quota updates also track when space becomes available again and raise or clear
 * near-quota and over-quota popups.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net.Http;
using System.Threading.Tasks;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Services.CloudDrive.Model;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.Photos;
using Amazon.CloudDrive.Services.PopupNotificationCenter;
using Amazon.CloudDrive.Services.Weblab;
using Amazon.CloudDrive.Workers;
using Serilog.Events;
using AccountInfo = Amazon.CloudDrive.Infrastructure.AccountInfo;
using Amazon.CloudDrive.Diagnostics;

namespace Amazon.CloudDrive.Services.CloudDrive.Workers
{
    public class CloudDriveAccountRefreshWorker : IWorker, IAccountService
    {
        /// <summary>
        /// Avatars are requested and cached as 60x60 squares, and the size is also part of the
        /// cache path, so changing it changes which cached file is looked up.
        /// </summary>
        const int AvatarViewBoxSize = 60;

        private readonly IAccountInfo _accountInfo;
        private readonly IAppSettings _appSettings;
        private readonly ICloudDriveAccountService _cloudDriveAccountService;
        private readonly ICloudDriveService _cloudDriveService;
        private readonly IThumbnailService _thumbnailService;
        private readonly ICustomerSettings _customerSettings;
        private readonly IEventService _eventService;
        private readonly Serilog.ILogger _logger;
        private readonly IPhotosService _photosService;
        private readonly IPopupNotificationCenter _notificationCenter;
        private readonly TickTockTimer _timer;
        /// <summary>
        /// Starts true, so a first quota read that shows free space publishes nothing.
        /// QuotaAvailable is published only after a read at or below zero is followed by a later
        /// positive read.
        /// </summary>
        private bool _wasQuotaAvailable;

        /// <summary>
        /// Set while a refresh or manual quota update is running and cleared in their
        /// continuations. While it is set, RefreshAccountInfo skips the tick and UpdateAccountInfo
        /// returns false.
        /// </summary>
        private bool _lockedForUpdate;
        private IDisposable _unsubscribeTimer;

        public CloudDriveAccountRefreshWorker(
            IAccountInfo accountInfo, 
            IAppSettings appSettings, 
            ICloudDriveAccountService cloudDriveAccountService,
            ICloudDriveService cloudDriveService, 
            IThumbnailService thumbnailService,
            ICustomerSettings customerSettings,
            IEventService eventService,
            Serilog.ILogger logger, 
            IPhotosService photosService,
            IPopupNotificationCenter notificationCenter,
            TickTockTimer timer
            )
        {
            _accountInfo = accountInfo;
            _appSettings = appSettings;
            _cloudDriveAccountService = cloudDriveAccountService;
            _cloudDriveService = cloudDriveService;
            _thumbnailService = thumbnailService;
            _customerSettings = customerSettings;
            _eventService = eventService;
            _logger = logger;
            _photosService = photosService;
            _notificationCenter = notificationCenter;
            _timer = timer;
            _wasQuotaAvailable = true;
        }

        /// <summary>
        /// Identifiers under which crashes and excessive restarts of this worker are reported.
        /// </summary>
        public HealthMetrics.WorkerCrash WorkerCrashMetric => HealthMetrics.WorkerCrash.CloudDriveAccountRefresh;
        public HealthMetrics.WorkerRestartedTooManyTimes WorkerRestartedTooManyTimesMetric => HealthMetrics.WorkerRestartedTooManyTimes.CloudDriveAccountRefresh;
        public Action<Exception> UnhandledException { get; set; }

        public Task<bool> Start()
        {
            // Fire-and-forget, so Start returns true without waiting for any network call. Later
            // timer ticks pass their time into the same RefreshAccountInfo.
            _ = Task.Run(() => RefreshAccountInfo(DateTimeOffset.Now));

            _unsubscribeTimer = _timer.TickEvery(() => TimeSpan.FromSeconds(_appSettings.CloudDriveAccountRefreshTimeInSeconds), RefreshAccountInfo);

            return Task.FromResult(true);
        }

        public Task<bool> Stop()
        {
            // The null-conditional makes Stop before Start a no-op.
            _unsubscribeTimer?.Dispose();

            return Task.FromResult(true);
        }

        public Task<bool> UpdateAccountInfo()
        {
            // A running refresh makes this return false at once, without contacting the quota
            // service.
            if (_lockedForUpdate)
            {
                return Task.FromResult(false);
            }

            _lockedForUpdate = true;

            return Task.Run(UpdateQuotaInfo)
                .ContinueWith(t =>
                {
                    // The flag is cleared before the result is examined, so a faulted task cannot
                    // leave later updates locked out.
                    _lockedForUpdate = false;

                    if (t.Exception != null)
                    {
                        // Passes a faulted task's aggregate exception to the UnhandledException
                        // callback before the result is read.
                        UnhandledException(t.Exception);
                    }

                    // True only when the quota call returned a successful response and its values
                    // were stored.
                    return t.IsCompleted && t.Result;
                }, TaskContinuationOptions.ExecuteSynchronously);
        }

        public async Task<string> GetProfileImage(string avatarNodeId)
        {
            // The cache path is built from the node id plus the size string "60,60", so each
            // avatar node gets one fixed thumbnail location.
            var thumbnailPath = ThumbnailWorker.CreateDefaultPath(avatarNodeId, $"{AvatarViewBoxSize},{AvatarViewBoxSize}");

            // A thumbnail still valid at that path is reused without a download. Otherwise a
            // smart-cropped one is written to the same path.
            if (!_thumbnailService.IsThumbnailValid(thumbnailPath))
            {
                _logger.Information($"Downloading Avatar Node: {avatarNodeId}");
                try
                {
                    await _thumbnailService.GetSmartCroppedThumbnail(avatarNodeId, null, AvatarViewBoxSize, AvatarViewBoxSize, thumbnailPath).ConfigureAwait(false);

                    App.AddHealthMetricWithPivot(HealthMetrics.Thumbnails.Loaded, Pivots.Attempt.Success);
                }
                catch (Exception)
                {
                    _logger.Error($"Unable to download avatar thumbnail path {thumbnailPath}");

                    App.AddHealthMetricWithPivot(HealthMetrics.Thumbnails.Loaded, Pivots.Attempt.Failed);

                    // Removes whatever may have been written at the path, then returns an empty
                    // string, which UpdatePreferences treats as no avatar.
                    _thumbnailService.DeleteThumbnails(LinqExtensions.FromSingle(thumbnailPath));

                    return string.Empty;
                }
            }

            return thumbnailPath;
        }

        private void RefreshAccountInfo(DateTimeOffset dateTimeOffset)
        {
            if (_lockedForUpdate)
            {
                return;
            }

            _logger.Debug($"Refreshing Quota and Preferences Information on account {dateTimeOffset}");

            _lockedForUpdate = true;

            // All four updates start together, and the continuation runs once every one has
            // finished. A failed update is only logged and does not stop the others from storing
            // their results.
            Task.WhenAll(new Task<bool>[] { UpdateQuotaInfo(), UpdatePreferences(), UpdateAccountFeatures(), UpdateUsageInfo() })
                .ContinueWith(task =>
                {
                    if (task.Exception != null)
                    {
                        _logger.Warning(task.Exception, "An operation failed when updating account info.");
                    }
                    // Clears the flag whether or not any update failed, so the next tick can
                    // refresh again.
                    return _lockedForUpdate = false;
                });
        }

        public async Task<bool> UpdateUsageInfo()
        {
            try
            {
                var response = await _cloudDriveService.GetUsage().ConfigureAwait(false);
                // A missing or unsuccessful response returns false and leaves the previously
                // stored usage values in place.
                if (response == null || !response.IsSuccessStatusCode)
                {
                    return false;
                }

                // The cast needs the concrete AccountInfo behind the interface. Any other
                // implementation throws, and the catch below logs it.
                var accountInfo = (AccountInfo)_accountInfo;
                GetUsageResponse data = response.Data;
                // A successful response with no data sets every usage field to null rather than
                // keeping old values.
                accountInfo.UsageByTypesInfo.UsageByDocuments = data?.doc;
                accountInfo.UsageByTypesInfo.UsageByOthers = data?.other;
                accountInfo.UsageByTypesInfo.UsageByPhotos = data?.photo;
                accountInfo.UsageByTypesInfo.UsageByVideos = data?.video;
                accountInfo.UsageByTypesInfo.LastUsageInfoCalculated = data?.lastCalculated;
                return true;
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to update usage info", ex);
            }
            return false;
        }

        private async Task<bool> UpdateQuotaInfo()
        {
            try
            {
                _logger.Debug("Calling CDAS#getQuota to refresh quota information");

                var quotaResponse = await _cloudDriveAccountService.GetQuota().ConfigureAwait(false);

                if (quotaResponse == null || (!quotaResponse.IsSuccessStatusCode))
                {
                    return false;
                }

                var accountInfo = (AccountInfo)_accountInfo;
                // Captured before the new quota is written, so NotifyQuotaChanges can compare the
                // old state with the new one.
                var wasNearQuota = accountInfo.IsNearQuota;
                var wasOverQuota = accountInfo.IsOverQuota;

                var quotaData = quotaResponse.Data;

                accountInfo.Plans = quotaData.plans;
                accountInfo.Available = quotaData.available;
                // True only when the feature is present, its type is UNLIMITED_PHOTOS and enabled
                // is true. A null feature gives false.
                accountInfo.IsUnlimitedPhotosFeatureEnabled =
                    quotaData.unlimitedPhotosFeature?.featureType == Model.CloudDriveAccountService.FeatureType.UNLIMITED_PHOTOS &&
                    quotaData.unlimitedPhotosFeature is {enabled: true};
                accountInfo.Quota = quotaData.quota;
                // A null lastCalculated becomes an empty string, which TryParseUnixTimestamp maps
                // to null.
                accountInfo.LastUsageInfoCalculated = TryParseUnixTimestamp(quotaData.lastCalculated ?? "");

                if (accountInfo.IsUnlimitedPhotosFeatureEnabled)
                {
                    accountInfo.AccountHyperLinkText = $"{Resources.Strings.clouddrive_desktop_youraccount_yourstoragetitle}: {Resources.Strings.clouddrive_desktop_unlimitedphotos}";
                }
                else
                {
                    // Without unlimited photos, the link text shows the total quota formatted by
                    // FileSize.
                    accountInfo.AccountHyperLinkText = $"{Resources.Strings.clouddrive_desktop_youraccount_yourstoragetitle}: {new FileSize(quotaData.quota)}";
                }

                // Two checks in sequence. The first records that space ran out. On a later call
                // with space above zero, the second publishes QuotaAvailable once and resets the
                // flag. For example, reads of 0 and then 500 publish the event on the second call
                // only.
                if (_wasQuotaAvailable && _accountInfo.Available <= 0)
                {
                    _wasQuotaAvailable = false;
                }

                if (!_wasQuotaAvailable && _accountInfo.Available > 0)
                {
                    _eventService.Publish(new AccountStateEvent(AccountState.QuotaAvailable));
                    _wasQuotaAvailable = true;
                }

                // Reached only after the quota values were stored, so a failed call leaves the
                // last-updated time untouched.
                accountInfo.UpdateAccountInfoLastUpdated();

                NotifyQuotaChanges(wasNearQuota, wasOverQuota);

                return true;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to update quota");
            }

            return false;
        }

        private void NotifyQuotaChanges(bool wasNearQuota, bool wasOverQuota)
        {
            // Closes the popup of a state the account has just left. When both flags were set and
            // both cleared, only the over-quota type is elapsed here.
            if (wasOverQuota && !_accountInfo.IsOverQuota)
            {
                _notificationCenter.ElapseTypes(NotificationType.OverQuota);
            }
            else if(wasNearQuota && !_accountInfo.IsNearQuota)
            {
                _notificationCenter.ElapseTypes(NotificationType.NearQuota);
            }

            // Expanded when no over-quota popup was ever shown, or the last one is older than the
            // configured delay. For example, with 86400 seconds and a popup last shown two days
            // ago, it is expanded.
            var showExpandedPopup = !_customerSettings.LastShownOverQuotaNotificationTime.HasValue ||
                                    (_customerSettings.LastShownOverQuotaNotificationTime.Value +
                                     TimeSpan.FromSeconds(_appSettings.NotifyOverQuotaAfterTimeInSeconds) <
                                     DateTimeOffset.Now);

            // Over quota takes precedence. Its popup replaces any near-quota one, while near quota
            // elapses over-quota popups and publishes its own with isNew false.
            if (_accountInfo.IsOverQuota)
            {
                _notificationCenter.ElapseTypes(NotificationType.NearQuota);
                _notificationCenter.Publish(NotificationFactory.Create(NotificationType.OverQuota, showExpandedPopup));
            }
            else if (_accountInfo.IsNearQuota)
            {
                _notificationCenter.ElapseTypes(NotificationType.OverQuota);
                _notificationCenter.Publish(NotificationFactory.Create(NotificationType.NearQuota, isNew: false));

                // NearQuotaEvent is published only for customers on the PersonalWelcome first-run
                // experience.
                if (_customerSettings.FtueVersion == Ftue.PersonalWelcome)
                {
                    _eventService.Publish(new NearQuotaEvent());
                }
            }
        }

        private async Task<bool> UpdatePreferences()
        {
            // Without a try/catch, exceptions here fault the returned task and surface in
            // RefreshAccountInfo's continuation as a logged warning.
            var response = await _cloudDriveService.GetPreferences().ConfigureAwait(false);

            if (response == null || !response.IsSuccessStatusCode)
            {
                return false;
            }

            var data = response.Data;

            var accountInfo = (AccountInfo)_accountInfo;
            accountInfo.AccountName = data.Name;
            accountInfo.RecognitionEnabled = data.RecognitionEnabled;

            // With no avatar node, name and recognition are still stored and the avatar path keeps
            // its previous value.
            if (data.AvatarNodeId == null)
            {
                return true;
            }

            var imagePath = await GetProfileImage(data.AvatarNodeId);

            // A failed avatar download clears the stored path and reports the update as failed.
            if (string.IsNullOrEmpty(imagePath))
            {
                accountInfo.AvatarPath = null;
                return false;
            }

            accountInfo.AvatarPath = imagePath;
            _logger.Information("Avatar Path : " + imagePath);

            return true;
        }

        private DateTimeOffset? TryParseUnixTimestamp(string timestampString)
        {
            if (string.IsNullOrEmpty(timestampString))
            {
                return null;
            }

            // The CDAS getQuota endpoint returns lastCalculated as a string-formatted float
            if (double.TryParse(timestampString, NumberStyles.Float, CultureInfo.InvariantCulture, out double timestampValue))
            {
                try
                {
                    // Convert.ToInt64 rounds to the nearest integer, with halves going to the even
                    // value, so "12.5" gives 12 seconds after the Unix epoch. Values outside the
                    // long range or the range DateTimeOffset supports throw, and the catch logs
                    // them and yields null.
                    var timestampSeconds = Convert.ToInt64(timestampValue);
                    return DateTimeOffset.FromUnixTimeSeconds(timestampSeconds);
                }
                catch (Exception ex)
                {
                    _logger.Error($"Unexpected error parsing unix timestamp '{timestampString}': {ex}");
                }
            }

            return null;
        }

        internal async Task<bool> UpdateAccountFeatures()
        {
            try
            {
                var response = await _photosService.GetAccountFeatures().ConfigureAwait(false);

                // A non-success response or a missing feature list returns false and leaves the
                // stored features unchanged.
                if (!response.IsSuccessStatusCode)
                {
                    return false;
                }

                if (response.Data?.AccountFeatures == null)
                {
                    return false;
                }

                // Starts from a copy of the stored features, so features absent from the response
                // keep their previous state. Listed features overwrite, with a later duplicate
                // winning, and the whole dictionary is assigned back once.
                var featuresDict = new Dictionary<AccountFeatureName, AccountFeatureState>(_customerSettings.AccountFeatures);

                foreach (var feature in response.Data.AccountFeatures)
                {
                    featuresDict[feature.FeatureName] = feature.FeatureState;
                }

                _customerSettings.AccountFeatures = featuresDict;
                return true;
            }
            catch (HttpRequestException canceledEx) when (canceledEx.InnerException is OperationCanceledException)
            {
                _logger.Warning("Operation was canceled", canceledEx);
                App.AddHealthMetric(HealthMetrics.Operation.UpdateAccountFeaturesCanceled, 1, null, LogEventLevel.Information);
            }
            catch (Exception ex)
            {
                _logger.Error("Failed to update account features in customer settings", ex);
            }

            return false;
        }
    }

    /// <summary>
    /// Carries no data. Its type alone identifies the event.
    /// </summary>
    public class CloudDriveGetChangesStartCompletedEvent : ICloudDriveEvent
    {
    }
}
