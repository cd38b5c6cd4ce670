/*
 * Holds the signed-in account's storage figures and entitlements as observable state for the UI.
 * Stored properties raise change notifications through RaiseAndSetIfChanged. Quota flags, help
 * texts and unlimited-plan flags are instead computed on every read from Quota, Available,
 * AccountInfoLastUpdated, Benefits and Plans. Computed properties raise nothing themselves, so
 * after new figures are set the caller invokes UpdateAccountInfoLastUpdated, which stamps the time
 * and raises notifications for several derived values. Until that first stamp, IsOverQuota stays
 * false whatever Available holds.
 */
namespace Amazon.CloudDrive.Infrastructure
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Helpers;
    using Intervals;
    using ReactiveUI;
    using Services.CloudDrive.Model;
    using  Amazon.CloudDrive.Resources;

    public class AccountInfo : ReactiveLiteObject, IAccountInfo
    {
        /// <summary>
        /// Plan ids treated as unlimited for everything; both also appear in _unlimitedPhotosPlans,
        /// so HasUnlimitedEverything being true implies HasUnlimitedPhotos is true.
        /// </summary>
        private readonly string[] _unlimitedEverythingPlans;
        /// <summary>
        /// Percent band from the configured threshold up to 100, used when the quota is under 2^40
        /// bytes.
        /// </summary>
        private readonly Range<double> _nearQuotaRange;
        /// <summary>
        /// Byte band from zero up to the configured free-space threshold, tested against Available
        /// when the quota is 2^40 bytes or more.
        /// </summary>
        private readonly Range<double> _nearQuotaBytes;

        private readonly string[] _unlimitedPhotosPlans = {"CDSPB00001", "CDSPUS0002", "CDSPUS0000", "CDSPUS0003", "CDSPUS0001"};

        public AccountInfo(IAppSettings appSettings)
        {
            if (appSettings == null)
            {
                throw new ArgumentNullException(nameof(appSettings), "[NullGuard] appSettings is null.");
            }

            _accountHyperLinkText = Strings.clouddrive_desktop_youraccount_yourstoragetitle;
            _nearQuotaRange = new Range<double>(appSettings.NearQuotaValueInPercent, 100);
            _nearQuotaBytes = new Range<double>(0, appSettings.NearQuotaValueInBytes);
            // Starts with an empty usage breakdown so UsageByTypesInfo is non-null before any data
            // arrives.
            _usageByTypesInfo = new UsageByTypesInfo();

            _unlimitedEverythingPlans = new string[]
            {
                "CDSPUS0002",
                "CDSPUS0000",
            };
        }

        private long _quota;
        public long Quota
        {
            get { return _quota; }
            set { this.RaiseAndSetIfChanged(ref _quota, value); }
        }

        private long _available;
        public long Available
        {
            get { return _available; }
            set { this.RaiseAndSetIfChanged(ref _available, value); }
        }

        private string _accountName;
        public string AccountName
        {
            get { return _accountName; }
            set { this.RaiseAndSetIfChanged(ref _accountName, value); }
        }

        private string _avatarPath;
        public string AvatarPath
        {
            get { return _avatarPath; }
            set { this.RaiseAndSetIfChanged(ref _avatarPath, value); }
        }

        private bool _recognitionEnabled;
        public bool RecognitionEnabled
        {
            get { return _recognitionEnabled; }
            set { this.RaiseAndSetIfChanged(ref _recognitionEnabled, value); }
        }

        private string _accountHyperLinkText;
        public string AccountHyperLinkText
        {
            get { return _accountHyperLinkText; }
            set { this.RaiseAndSetIfChanged(ref _accountHyperLinkText, value); }
        }

        private DateTimeOffset? _accountInfoLastUpdated;
        public DateTimeOffset? AccountInfoLastUpdated
        {
            get { return _accountInfoLastUpdated; }
            private set { this.RaiseAndSetIfChanged(ref _accountInfoLastUpdated, value); }
        }

        private AccountInfoStatus _status;
        public AccountInfoStatus Status
        {
            get { return _status; }
            set { this.RaiseAndSetIfChanged(ref _status, value); }
        }

        private UsageByTypesInfo _usageByTypesInfo;
        public UsageByTypesInfo UsageByTypesInfo
        {
            get { return _usageByTypesInfo; }
            set { this.RaiseAndSetIfChanged(ref _usageByTypesInfo, value); }
        }

        /// <summary>
        /// Falls back to DateTimeOffset.MinValue when the account was never stamped, so a text is
        /// produced even before the first update.
        /// </summary>
        public string QuotaLastUpdatedText => string.Format(Strings.clouddrive_desktop_youraccount_lastupdatedformat, AccountInfoLastUpdated?.ToAgoShortString() ?? DateTimeOffset.MinValue.ToAgoShortString());

        /// <summary>
        /// Picks the prime-customer tooltip when HasPrimeBenefit or the unlimited-photos feature
        /// flag holds, and the non-prime one otherwise.
        /// </summary>
        public string StorageHelpText =>
            !(HasPrimeBenefit || IsUnlimitedPhotosFeatureEnabled)
            ? Strings.clouddrive_desktop_youraccount_nonprimecustomers_storagetooltip
            : Strings.clouddrive_desktop_youraccount_primecustomers_storagetooltip;

        public string StorageHelpSubTextHyperLinkText =>
            Strings.clouddrive_desktop_youraccount_primecustomers_storagetooltip_subtext;

        public bool ShouldShowUpgradeOption => IsOverQuota || IsNearQuota;

        /// <summary>
        /// Bytes in use; with Quota 100 and Available 30 this is 70.
        /// </summary>
        public long UsedQuota => Quota - Available;

        /// <summary>
        /// Counts as over quota only once account data has been stamped as updated and no bytes
        /// remain; an Available of exactly zero counts as over.
        /// </summary>
        public bool IsOverQuota => AccountInfoLastUpdated.HasValue && Available <= 0;

        public bool IsNearQuota
        {
            get
            {
                // Over-quota takes precedence, so at most one of IsOverQuota and IsNearQuota is
                // true.
                if (IsOverQuota)
                {
                    return false;
                }

                // 1099511627776 is 2^40 bytes (1 TiB). Below it the check is by percent used:
                // Quota 100, Available 15 and a threshold of 80 give 85 percent, inside 80..100,
                // so the account is near quota. At or above it the check is by bytes left instead.
                if (Quota < 1099511627776L)
                {
                    var usedPercentage = (UsedQuota / (double)Quota) * 100;
                    return _nearQuotaRange.IsWithinRange(usedPercentage);
                }
                else
                {
                    return _nearQuotaBytes.IsWithinRange(Available);
                }
            }
        }

        public Subscription Subscription { get; set; }

        public bool HasPrimeBenefit
        {
            // True when any benefit carries that id and has not yet expired; a null Benefits list
            // gives false.
            get { return Benefits?.Any(b => b.expiration > DateTimeOffset.UtcNow && b.benefit == "CDSPB00001") ?? false; }
        }

        public bool HasUnlimitedPhotos
        {
            get
            {
                if (HasPrimeBenefit ||
                    IsUnlimitedPhotosFeatureEnabled)
                {
                    return true;
                }

                // Otherwise true when any plan id is in _unlimitedPhotosPlans; a null Plans list
                // gives false.
                return Plans?.Any(p => _unlimitedPhotosPlans.Contains(p)) ?? false;
            }
        }

        public bool IsUnlimitedPhotosFeatureEnabled { get; set; }

        public bool HasUnlimitedEverything
        {
            get { return Plans?.Any(p => _unlimitedEverythingPlans.Contains(p)) ?? false; }
        }

        public bool HasPlans
        {
            get { return Plans?.Any() ?? false; }
        }

        private IReadOnlyList<Benefit> _benefits;
        public IReadOnlyList<Benefit> Benefits
        {
            get { return _benefits; }
            set { this.RaiseAndSetIfChanged(ref _benefits, value); }
        }

        /// <summary>
        /// Plain auto-property with no change notification; the plan-based flags read it on each
        /// access, so they reflect a new list at once but bindings are not told.
        /// </summary>
        public IReadOnlyList<string> Plans { get; set; }

        /// <summary>
        /// Stamps local time and raises notifications for the four derived members below; other
        /// derived members such as IsOverQuota and IsNearQuota get none here.
        /// </summary>
        public void UpdateAccountInfoLastUpdated()
        {
            AccountInfoLastUpdated = DateTimeOffset.Now;
            this.RaisePropertyChanged(nameof(HasPrimeBenefit));
            this.RaisePropertyChanged(nameof(ShouldShowUpgradeOption));
            this.RaisePropertyChanged(nameof(UsedQuota));
            this.RaisePropertyChanged(nameof(IsUnlimitedPhotosFeatureEnabled));
        }

        private DateTimeOffset? _lastUsageInfoCalculated;
        public DateTimeOffset? LastUsageInfoCalculated
        {
            get { return _lastUsageInfoCalculated; }
            set { this.RaiseAndSetIfChanged(ref _lastUsageInfoCalculated, value); }
        }
    }
}
