/*
 * Declares per-customer preferences and client state persisted as JSON: device identity, sync and
 * backup choices, transfer limits and queue counts, proxy setup, notification and onboarding
 * flags, timestamps, cached Weblab assignments, modal view records and feature gates. Every
 * property except Changed is read-write and marked for serialization, and Changed publishes the
 * settings object to observers.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using Newtonsoft.Json;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.ModalWindow;
using Amazon.CloudDrive.Services.Weblab.Model;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// Opt-in member serialization means Json.NET writes only members marked [JsonProperty].
    /// </summary>
    [JsonObject(MemberSerialization.OptIn)]
    public interface ICustomerSettings
    {
        [JsonProperty]
        string DeviceName { get; set; }
        [JsonProperty]
        string DeviceSourceId { get; set; }
        /// <summary>
        /// The service stage the account calls go to; null means production.
        /// </summary>
        [JsonProperty]
        string ServiceEnvironment { get; set; }
        /// <summary>
        /// It is still marked [JsonProperty], so stored values keep round-tripping through JSON
        /// even though direct use raises a compiler warning.
        /// </summary>
        [Obsolete("Use IAppSyncFolder.Path instead of directly calling the customer setting.")]
        [JsonProperty]
        string SyncPath { get; set; }
        [JsonProperty]
        bool PreviouslyEnabledSync { get; set; }
        [JsonProperty]
        bool HasSyncBeenMigratedToBackup { get; set; }
        [JsonProperty]
        bool ShowNotifications { get; set; }
        [JsonProperty]
        bool ExcludeHiddenFilesAndFolders { get; set; }
        [JsonProperty]
        bool NotificationIconInfoNotificationShown { get; set; }
        /// <summary>
        /// These rates are in kilobytes per second, matching the throttle bounds exposed by
        /// IAppSettings, and nothing here enforces those bounds.
        /// </summary>
        [JsonProperty]
        int DownloadTransferKiloBytesPerSecond { get; set; }
        [JsonProperty]
        int UploadTransferKiloBytesPerSecond { get; set; }
        /// <summary>
        /// These settable queue counts have matching minimum and maximum values in IAppSettings,
        /// but neither interface keeps them in that range.
        /// </summary>
        [JsonProperty]
        int DownloadQueues { get; set; }
        [JsonProperty]
        int UploadQueues { get; set; }
        [JsonProperty]
        bool ExcludeNewCloudFolders { get; set; }
        [JsonProperty]
        AppMode AppMode { get; set; }
        [JsonProperty]
        int OnboardingVersion { get; set; }
        [JsonProperty]
        ProxySettingsType ProxySettingsType { get; set; }
        [JsonProperty]
        string ProxyServer { get; set; }
        /// <summary>
        /// The port is nullable, so "no port set" is distinct from a port of zero.
        /// </summary>
        [JsonProperty]
        int? ProxyPort { get; set; }        
        /// <summary>
        /// Carries no [JsonProperty], so under opt-in serialization this stream is not part of the
        /// persisted data.
        /// </summary>
        IObservable<ICustomerSettings> Changed { get; }
        [JsonProperty]
        int ReleaseNotesVersion { get; set; }
        [JsonProperty]
        BackupItemsDisplayMode BackupItemsDisplayMode { get; set; }
        [JsonProperty]
        bool EnableAutoConnect { get; set; }
        /// <summary>
        /// The interval is stored as a string, while the IAppSettings onboarding defaults use the
        /// IntervalOption enum.
        /// </summary>
        [JsonProperty]
        string BackupItemInterval { get; set; }
        [JsonProperty]
        ContentFilter ContentFilter { get; set; }
        [JsonProperty]
        bool EnableDeduplicationForPhotosAndVideos { get; set; }
        [JsonProperty]
        bool EnableNotificationBadging { get; set; }
        [JsonProperty]
        bool IsGetChangesInStuckState { get; set; }
        [JsonProperty]
        bool FilterOutPotentialDuplicatesFromApplePhotosLibrary { get; set; }
        [JsonProperty]
        bool HasCustomerSeenApplePhotosDuplicatesPrompt { get; set; }
        /// <summary>
        /// These timestamps are nullable, so an unset value is distinct from any actual time.
        /// </summary>
        [JsonProperty]
        DateTimeOffset? LastShownOverQuotaNotificationTime { get; set; }
        [JsonProperty]
        DateTimeOffset? DelighterTrackingTime { get; set; }
        [JsonProperty]
        DateTimeOffset? LastShownDelighterTime { get; set; }
        [JsonProperty]
        DateTimeOffset? LastSentBackupMetrics { get; set; }
        [JsonProperty]
        int DelighterNotificationCount { get; set; }
        /// <summary>
        /// The map is keyed by handler key, with each value a DateTimeOffset.
        /// </summary>
        [JsonProperty]
        IDictionary<ConditionalEventHandlerKey, DateTimeOffset> SatisfiedConditonalEventHandlers { get; set; }
        [JsonProperty]
        IDictionary<Services.Photos.AccountFeatureName, Services.Photos.AccountFeatureState> AccountFeatures { get; set; }
        [JsonProperty]
        bool HasBackfilledHiddenNodes { get; set; }
        [JsonProperty]
        int FtueVersion { get; set; }
        /// <summary>
        /// A nullable bool, so an unset value is distinct from both true and false. IAppSettings
        /// separately exposes a plain-bool DefaultShouldCollapseNavigationMenu.
        /// </summary>
        [JsonProperty]
        bool? ShouldCollapseNavigationMenu { get; set; }
        /// <summary>
        /// Represents the order and values for the last batch of Weblab assignments for the customer.        
        /// Map is <<Weblab treatment>, <Weblab Assignment>>.     
        /// </summary>
        [JsonProperty]
        ConcurrentDictionary<string, CachedAssignment> CachedWeblabAssignments { get; set; }

        /// <summary>
        /// Gets or sets the modal views that have and have not been seen by the customer.
        /// The key is the modal view's OperationName in the IHttpOperationAttribute.
        /// </summary>
        [JsonProperty]
        IDictionary<string, ModalViewCustomerSetting> ModalViews { get; set; }

        [JsonProperty]
        int SyncBannerDismissedVersion { get; set; }

        [JsonProperty]
        bool ForceShowNameConflictModal { get; set; }

        /// <summary>
        /// This map uses the same value type as IFeatureGateManager.FeatureGateStatuses, which is
        /// exposed read-only, but this property is settable and mutable.
        /// </summary>
        [JsonProperty]
        IDictionary<string, Helpers.FeatureGateStatus> FeatureGates { get; set; }
    }
}
