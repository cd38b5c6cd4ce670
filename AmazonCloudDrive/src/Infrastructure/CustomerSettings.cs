/*
 * Exposes each customer setting as a typed property over an ISettingsDatabase, reading with a
 * per-property fallback and usually writing only when the value differs from the current read.
 * Several integer settings are clamped on read to minimum and maximum values from IAppSettings,
 * and FeatureGates capitalizes its keys on the way out. The base ReloadSettingsOnChange watches
 * the store: when it reports a change, WatcherChangedAction publishes this instance through
 * Changed on a thread-pool task. A Json.NET error callback logs serialization failures and marks
 * them handled so one bad member does not abort the whole pass.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;

namespace Amazon.CloudDrive.Infrastructure
{
    using System;
    using JetBrains.Annotations;
    using Amazon.CloudDrive.Services.Weblab.Model;
    using Amazon.CloudDrive.UI.Helpers;
    using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
    using Amazon.CloudDrive.Helpers;
    using Amazon.CloudDrive.Services.Events;
    using Amazon.CloudDrive.Services.Photos;
    using Amazon.CloudDrive.Services.ModalWindow;
    using Newtonsoft.Json.Serialization;

    public class CustomerSettings : ReloadSettingsOnChange, ICustomerSettings
    {
        /// <summary>
        /// Version numbers published as constants. This class stores the matching
        /// ReleaseNotesVersion, FtueVersion and SyncBannerDismissedVersion values but never
        /// compares them against these constants itself.
        /// </summary>
        public const int CurrentReleaseNotesVersion = 19;
        public const int CurrentFtueVersion = 1;
        public const int CurrentSyncBannerVersion = 1;

        public const string SettingsFile = "settings.json";
        private readonly IAppSettings _appSettings;
        /// <summary>
        /// Never assigned, so it holds default(AppMode), the enum's zero value, and AppMode reads
        /// that when nothing is stored.
        /// </summary>
        public static readonly AppMode DefaultAppMode;

        private readonly ISettingsDatabase _db;
        /// <summary>
        /// Pushed from WatcherChangedAction and exposed read-only through Changed. Every
        /// notification carries this same instance, not a snapshot.
        /// </summary>
        private readonly Subject<ICustomerSettings> _changed;

        public CustomerSettings(ISettingsDatabase db, IAppSettings appSettings)
        {
            if (db == null) throw new ArgumentNullException("db", "[NullGuard] db is null.");
            if (appSettings == null) throw new ArgumentNullException("appSettings", "[NullGuard] appSettings is null.");

            _db = db;
            _appSettings = appSettings;
            // The subject is created before SetupWatcher runs, so _changed already exists when a
            // watcher callback reaches WatcherChangedAction.
            _changed = new Subject<ICustomerSettings>();

            SetupWatcher(_db);
        }

        public IObservable<ICustomerSettings> Changed => _changed;

        public string DeviceName
        {
            // Falls back to the machine name, so a fresh install reports the computer's name until
            // one is set.
            get => _db.AutoGet(Environment.MachineName);
            set
            {
                // Setters compare against the property's own getter, so a write that matches the
                // current or fallback value touches nothing in the store.
                if (DeviceName != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public string DeviceSourceId
        {
            get => _db.AutoGet<string>(null);
            set
            {
                if (DeviceSourceId != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public string ServiceEnvironment
        {
            get => _db.AutoGet<string>(null);
            set
            {
                if (ServiceEnvironment != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public string SyncPath
        {
            // Unlike the other properties, an unset value is an error here. Null or empty makes
            // the getter throw CustomerSettingNotProvidedException instead of returning a
            // fallback.
            get
            {
                var syncPath = _db.AutoGet<string>(null);

                if (!string.IsNullOrEmpty(syncPath))
                {
                    return syncPath;
                }

                throw new CustomerSettingNotProvidedException(nameof(SyncPath));
            }
            set
            {
                // Compares against the raw stored value rather than the SyncPath getter, because
                // the getter throws while the path is still unset and the first assignment would
                // never get through.
                if (_db.AutoGet<string>(null) != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public bool PreviouslyEnabledSync
        {
            get => _db.AutoGet(false);
            set
            {
                if (PreviouslyEnabledSync != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public bool HasSyncBeenMigratedToBackup
        {
            get => _db.AutoGet(false);
            set
            {
                if (HasSyncBeenMigratedToBackup != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public bool ExcludeHiddenFilesAndFolders
        {
            get => _db.AutoGet(true);
            set
            {
                if (ExcludeHiddenFilesAndFolders != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public bool ShowNotifications
        {
            get => _db.AutoGet(true);
            set
            {
                if (ShowNotifications != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public bool OnboardingComplete
        {
            get => _db.AutoGet(false);
            set
            {
                if (OnboardingComplete != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public bool NotificationIconInfoNotificationShown
        {
            get => _db.AutoGet(false);
            set
            {
                if (NotificationIconInfoNotificationShown != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public int DownloadTransferKiloBytesPerSecond
        {
            get
            {
                // A stored 0, or no stored value, is returned before clamping, so zero stays
                // distinct even when the configured minimum is above zero. With min 10 and max
                // 100, stored 0 gives 0, 5 gives 10, 150 gives 100 and 50 gives 50.
                var setting = _db.AutoGet(0);

                if (setting == 0)
                {
                    return setting;
                }

                return CheckMinMax(
                        setting,
                        _appSettings.CustomerSettingsMinSupportedBandwidthThrottleRateInKiloBytesPerSecond,
                        _appSettings.CustomerSettingsMaxSupportedBandwidthThrottleRateInKiloBytesPerSecond);
            }
            set
            {
                // The comparison uses the clamped read. If the raw stored value is out of range,
                // assigning exactly its clamped value counts as no change and the raw value stays
                // stored.
                if (DownloadTransferKiloBytesPerSecond != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public int UploadTransferKiloBytesPerSecond
        {
            get
            {
                var setting = _db.AutoGet(0);

                if (setting == 0)
                {
                    return setting;
                }

                return CheckMinMax(
                        setting,
                        _appSettings.CustomerSettingsMinSupportedBandwidthThrottleRateInKiloBytesPerSecond,
                        _appSettings.CustomerSettingsMaxSupportedBandwidthThrottleRateInKiloBytesPerSecond);
            }
            set
            {
                if (UploadTransferKiloBytesPerSecond != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public int DownloadQueues
        {
            // With nothing stored, the fallback is the app-level DownloadQueues value, and it is
            // clamped too. Every read therefore lands within the supported range for download
            // queues, whatever is stored.
            get => CheckMinMax(_db.AutoGet(_appSettings.DownloadQueues),
                    _appSettings.CustomerSettingsMinSupportedDownloadQueues,
                    _appSettings.CustomerSettingsMaxSupportedDownloadQueues);
            set
            {
                if (DownloadQueues != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public int UploadQueues
        {
            // Same scheme as DownloadQueues, using the upload fallback and the upload limits from
            // app settings.
            get => CheckMinMax(_db.AutoGet(_appSettings.UploadQueues),
                    _appSettings.CustomerSettingsMinSupportedUploadQueues,
                    _appSettings.CustomerSettingsMaxSupportedUploadQueues);
            set
            {
                if (UploadQueues != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public bool ExcludeNewCloudFolders
        {
            get => _db.AutoGet(true);
            set
            {
                if (ExcludeNewCloudFolders != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public AppMode AppMode
        {
            get => _db.AutoGet(DefaultAppMode);
            set
            {
                if (AppMode != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public int OnboardingVersion
        {
            // Clamped to at least 1 and with no practical upper bound. A stored 0 or a negative
            // value reads as 1. Assigning 0 still writes, because 0 differs from the clamped 1,
            // yet it reads back as 1.
            get => CheckMinMax(_db.AutoGet(1), 1, int.MaxValue);
            set
            {
                if (OnboardingVersion != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public ProxySettingsType ProxySettingsType
        {
            get => _db.AutoGet(ProxySettingsType.AutoDetect);
            set
            {
                if (ProxySettingsType != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public string ProxyServer
        {
            // An empty string rather than null means no server is stored, while ProxyPort uses
            // null for the same purpose.
            get => _db.AutoGet(string.Empty);
            set
            {
                if (ProxyServer != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public int? ProxyPort
        {
            get => _db.AutoGet<int?>(null);
            set
            {
                if (ProxyPort != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public int ReleaseNotesVersion
        {
            get => _db.AutoGet(0);
            set
            {
                if (ReleaseNotesVersion != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public bool EnableAutoConnect
        {
            get => _db.AutoGet(true);
            set
            {
                if (EnableAutoConnect != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public BackupItemsDisplayMode BackupItemsDisplayMode
        {
            get => _db.AutoGet(BackupItemsDisplayMode.DrillDown);
            set
            {
                if (BackupItemsDisplayMode != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public string BackupItemInterval
        {
            // The fallback is the interval expression's string form, so this setting is kept and
            // compared as text rather than as a parsed interval.
            get => _db.AutoGet(IntervalOptionEnumExtensions.ImmediateIntervalExpression.ToString());
            set
            {
                if (BackupItemInterval != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public ContentFilter ContentFilter
        {
            // Both this fallback and the dedupe fallback below come from IAppSettings. An unset
            // value therefore follows the app configuration instead of a constant fixed in this
            // class.
            get => _db.AutoGet(_appSettings.DefaultPostOnboardingContentFilter);
            set
            {
                if (ContentFilter != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public bool EnableDeduplicationForPhotosAndVideos
        {
            get => _db.AutoGet(_appSettings.DefaultPostOnboardingDedupeChecked);
            set
            {
                if (EnableDeduplicationForPhotosAndVideos != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public bool EnableNotificationBadging
        {
            get => _db.AutoGet(true);
            set
            {
                if (EnableNotificationBadging != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public bool IsGetChangesInStuckState
        {
            get => _db.AutoGet(false);
            set
            {
                if (IsGetChangesInStuckState != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public bool FilterOutPotentialDuplicatesFromApplePhotosLibrary
        {
            get => _db.AutoGet(false);
            set
            {
                if (FilterOutPotentialDuplicatesFromApplePhotosLibrary != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public bool HasCustomerSeenApplePhotosDuplicatesPrompt
        {
            get => _db.AutoGet(false);
            set
            {
                if (HasCustomerSeenApplePhotosDuplicatesPrompt != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public DateTimeOffset? LastShownOverQuotaNotificationTime
        {
            // Read with no explicit fallback.
            get => _db.AutoGet<DateTimeOffset?>();
            set
            {
                if (LastShownOverQuotaNotificationTime != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public DateTimeOffset? DelighterTrackingTime
        {
            get => _db.AutoGet<DateTimeOffset?>();
            set
            {
                if (DelighterTrackingTime != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public DateTimeOffset? LastShownDelighterTime
        {
            get => _db.AutoGet<DateTimeOffset?>();
            set
            {
                if (LastShownDelighterTime != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public DateTimeOffset? LastSentBackupMetrics
        {
            get => _db.AutoGet<DateTimeOffset?>();
            // Written on every assignment, with no comparison against the current value. The same
            // holds for the dictionary properties, HasBackfilledHiddenNodes,
            // ShouldCollapseNavigationMenu, ForceShowNameConflictModal and FeatureGates.
            set => _db.AutoSet(value);
        }

        public int DelighterNotificationCount
        {
            get => _db.AutoGet(0);
            set
            {
                if (DelighterNotificationCount != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public IDictionary<ConditionalEventHandlerKey, DateTimeOffset> SatisfiedConditonalEventHandlers
        {
            // The fallback dictionary is built anew on each read, so two reads with nothing stored
            // return different empty instances.
            get => _db.AutoGet(new Dictionary<ConditionalEventHandlerKey, DateTimeOffset>());
            set => _db.AutoSet(value);
        }

        public IDictionary<AccountFeatureName, AccountFeatureState> AccountFeatures
        {
            get => _db.AutoGet(new Dictionary<AccountFeatureName, AccountFeatureState>());
            set => _db.AutoSet(value);
        }

        public bool HasBackfilledHiddenNodes
        {
            get => _db.AutoGet(false);
            set => _db.AutoSet(value);
        }

        public int FtueVersion
        {
            get => _db.AutoGet(0);
            set
            {
                if (FtueVersion != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public ConcurrentDictionary<string, CachedAssignment> CachedWeblabAssignments
        {
            get => _db.AutoGet(new ConcurrentDictionary<string, CachedAssignment>());
            set => _db.AutoSet(value);
        }

        public IDictionary<string, ModalViewCustomerSetting> ModalViews
        {
            // The declared type is IDictionary, but the fallback instance built here is a
            // ConcurrentDictionary.
            get => _db.AutoGet(new ConcurrentDictionary<string, ModalViewCustomerSetting>());
            set => _db.AutoSet(value);
        }

        [CanBeNull]
        public bool? ShouldCollapseNavigationMenu
        {
            // Null means no preference is stored, as distinct from an explicit true or false.
            get => _db.AutoGet<bool?>(defaultValue: null);
            set => _db.AutoSet(value);
        }

        public int SyncBannerDismissedVersion
        {
            get => _db.AutoGet(0);
            set
            {
                if (SyncBannerDismissedVersion != value)
                {
                    _db.AutoSet(value);
                }
            }
        }

        public bool ForceShowNameConflictModal
        {
            // Defaults to true, so the name-conflict modal is forced until false is assigned.
            get => _db.AutoGet<bool>(defaultValue: true);
            set => _db.AutoSet(value);
        }

        public IDictionary<string, FeatureGateStatus> FeatureGates
        {
            get
            {
                // Keys are returned with their first character upper-cased, for example
                // "syncEnabled" becomes "SyncEnabled". Keys that differ only in that first
                // character end up under one name, and the later one in enumeration order wins.
                var featureGates = _db.AutoGet(new Dictionary<string, FeatureGateStatus>());
                var toReturn = new Dictionary<string, FeatureGateStatus>();

                // A null stored dictionary yields an empty one instead, so callers can always
                // enumerate the result.
                if (featureGates == null)
                {
                    return toReturn;
                }

                foreach (var gate in featureGates)
                {
                    var name = char.ToUpper(gate.Key[0]) + gate.Key.Substring(1);
                    toReturn[name] = gate.Value;
                }

                return toReturn;
            }
            // Stores the dictionary exactly as given, without the capitalization the getter
            // applies, so keys read back can differ from the keys written.
            set => _db.AutoSet(value);
        }

        /// <summary>
        /// Returns min when the value is below it, max when above it, and the value itself
        /// otherwise. Bounds are inclusive, and min is checked first.
        /// </summary>
        private int CheckMinMax(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }
            else if (value > max)
            {
                return max;
            }

            return value;
        }

        protected override void WatcherChangedAction()
        {
            // Subscribers run on a thread-pool task, so a slow or failing handler does not block
            // the watcher. The base action may also run before the notification is delivered.
            Task.Run(() =>
            {
                _changed.OnNext(this);
            }).ObserveFaults();
            base.WatcherChangedAction();
        }

        [OnError]
        internal void OnError(StreamingContext context, ErrorContext errorContext)
        {
            // Reading AppMode here goes back to the settings database, and its value is included
            // in the warning.
            App.Logger.Warning(errorContext.Error,
                $"Couldn't completely serialize customer settings, current app mode {AppMode}");
            // Setting Handled tells Json.NET to swallow this error and carry on with the remaining
            // members, instead of letting the exception end serialization.
            errorContext.Handled = true;
        }
    }
}
