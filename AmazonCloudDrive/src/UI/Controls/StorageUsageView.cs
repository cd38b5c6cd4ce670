/*
 * Shows the account's storage usage as a small circular progress indicator, a caption, a detail
 * line of used and total size, and an upgrade hyperlink, all laid out with Auto Layout. The
 * constructor builds the subviews, subscribes to changes of the account's Available and Quota
 * properties, and fills in the current values once. Each change is moved to the main thread, where
 * UpdateStorageView recomputes the used fraction, the detail text and the circle color. The
 * subscription lives in a CompositeDisposable that Dispose releases along with the subviews.
 */
using System;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using Foundation;
using JetBrains.Annotations;
using ReactiveUI;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.Utilities;
using Amazon.CloudDrive.UI.Helpers;

namespace Amazon.CloudDrive.UI.Controls
{
    public class StorageUsageView : NSView
    {
        /// <summary>
        /// All quota numbers and flags come from here. The argument is required, and a null value
        /// throws in the constructor.
        /// </summary>
        private readonly IAccountInfo _accountInfo;
        private CompositeDisposable _scope;

        private CustomCircularProgress _storageCircle;
        private NSTextField _storageLabel;
        private NSTextField _storageDetails;
        private DriveButton _upgradeStorageHyperlink;

        private const float ProgressIndicatorSize = 30f;

        public StorageUsageView(IAccountInfo accountInfo)
        {
            if (accountInfo == null)
            {
                throw new ArgumentNullException("accountInfo", "[NullGuard] accountInfo is null.");
            }

            _accountInfo = accountInfo;

            Initialize();
        }

        /// <summary>
        /// The order matters. WireEvents and UpdateStorageView use the subviews that CreateViews
        /// makes, and the first UpdateStorageView fills the views before any property change has
        /// fired.
        /// </summary>
        private void Initialize()
        {
            TranslatesAutoresizingMaskIntoConstraints = false;
            CreateViews();
            WireEvents();
            UpdateStorageView();
        }

        private void CreateViews()
        {
            _storageCircle = new CustomCircularProgress()
            {
                TranslatesAutoresizingMaskIntoConstraints = false,
                Identifier = "MainView_StorageUsage_Circle"
            };

            _storageLabel = new NSTextField
            {
                StringValue = Strings.clouddrive_desktop_storage_usage_label,
                Editable = false,
                Bordered = false,
                DrawsBackground = false,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Font = UIExtensions.GetEmberFontOrDefault(14, UIExtensions.FontWeight.Regular),
                TextColor = UIExtensions.PrimaryTextColor,
                Identifier = "MainView_StorageUsage_Text"
            };

            _storageDetails = new NSTextField
            {
                Editable = false,
                Bordered = false,
                DrawsBackground = false,
                TranslatesAutoresizingMaskIntoConstraints = false,
                Font = UIExtensions.GetEmberFontOrDefault(12, UIExtensions.FontWeight.Regular),
                TextColor = UIExtensions.SecondaryTextColor,
                Identifier = "MainView_StorageUsedGB_Text"
            };

            // The link text is chosen from HasUnlimitedPhotos at construction. UpdateStorageView
            // does not change it afterwards.
            _upgradeStorageHyperlink = DriveButton.HyperlinkButton(GetUpgradeHyperlinkTextValue(), 12);
            _upgradeStorageHyperlink.NormalTextColor = Theme.Colors.Accent3.GetNSColor();
            _upgradeStorageHyperlink.HoverTextColor = Theme.Colors.Accent2.GetNSColor();
            // A low priority of 250 lets this button be compressed horizontally first when the row
            // runs out of width.
            _upgradeStorageHyperlink.SetContentCompressionResistancePriority(250f, NSLayoutConstraintOrientation.Horizontal);
            _upgradeStorageHyperlink.SetIdentifier("MainView_ManageStorageFooter_Button");

            AddSubview(_storageCircle);
            AddSubview(_storageLabel);
            AddSubview(_storageDetails);
            AddSubview(_upgradeStorageHyperlink);

            // The circle is 30 by 30 at the left edge, centered vertically. The caption sits 8
            // right of the circle, with its top 5 above the circle's top. The details sit 8 right
            // of the circle and 5 below the caption. The hyperlink sits 10 right of the details on
            // the same top line, and its trailing edge is held at or inside this view's trailing
            // edge.
            AddConstraints(new[]
            {
                _storageCircle.SameLeftAs(this),
                _storageCircle.CenteredVertically(this),
                _storageCircle.WithWidth(ProgressIndicatorSize),
                _storageCircle.WithHeight(ProgressIndicatorSize),

                _storageLabel.ToTheRightOf(_storageCircle).Plus(8),
                _storageLabel.SameTopAs(_storageCircle).Plus(-5),

                _storageDetails.ToTheRightOf(_storageCircle).Plus(8),
                _storageDetails.Below(_storageLabel).Plus(5),

                _upgradeStorageHyperlink.ToTheRightOf(_storageDetails).Plus(10),
                _upgradeStorageHyperlink.SameTopAs(_storageDetails),
                _upgradeStorageHyperlink.SameTrailingAs(this).OrLessThan()
            });
        }

        private void WireEvents()
        {
            _scope = new CompositeDisposable();

            // Both property streams are reduced to Unit and merged, so a change to either triggers
            // the same full refresh. ObserveOn runs that refresh on the main thread, where the
            // AppKit views are updated.
            Observable.Merge(
                _accountInfo.ObservableForPropertyValue(x => x.Available).ToUnit(),
                _accountInfo.ObservableForPropertyValue(x => x.Quota).ToUnit())
                .ObserveOn(RxApp.MainThreadScheduler)
                .Subscribe(_ => UpdateStorageView())
                .WithScope(_scope);
        }

        private void UpdateStorageView()
        {
            double usedQuota = _accountInfo.UsedQuota;
            double quota = _accountInfo.Quota;

            // The percentage is divided straight back by 100, so progress is the plain fraction
            // used over quota. For example, 25 GB used of 100 GB gives 25, then 0.25 for the
            // circle.
            var usedQuotaPercentage = usedQuota / quota * 100;
            var progress = usedQuotaPercentage / 100;

            _storageCircle.UpdateProgress((nfloat)progress);
            // The used size is the first format argument and the quota the second, both formatted
            // by FileSize.ToString. The format string is picked by HasUnlimitedPhotos.
            _storageDetails.StringValue = string.Format(GetStorageUsageDetailsValue(), FileSize.ToString(_accountInfo.UsedQuota), FileSize.ToString(_accountInfo.Quota));

            // Near-quota is checked first, so when IsNearQuota and IsOverQuota are both true the
            // near-quota color is used.
            if (_accountInfo.IsNearQuota)
            {
                _storageCircle.ProgressColor = UIExtensions.NearQuotaColor.CGColor;
            }
            else if (_accountInfo.IsOverQuota)
            {
                _storageCircle.ProgressColor = UIExtensions.OverQuotaColor.CGColor;
            }
            else
            {
                _storageCircle.ProgressColor = UIExtensions.NormalCircleQuotaColor.CGColor;
            }
        }

        private string GetStorageUsageDetailsValue()
        {
            if (_accountInfo.HasUnlimitedPhotos)
            {
                return Strings.clouddrive_desktop_prime_storage_usage_value;
            }
            else
            {
                return Strings.clouddrive_desktop_storage_usage_value;
            }
        }

        private string GetUpgradeHyperlinkTextValue()
        {
            if (_accountInfo.HasUnlimitedPhotos)
            {
                return Strings.clouddrive_desktop_notification_overquota_unlimitedphotos_button;
            }
            else
            {
                return Strings.clouddrive_desktop_notification_overquota_freetier_button;
            }
        }

        /// <summary>
        /// Exposes clicks on the upgrade hyperlink as a Unit stream for the owning view to
        /// subscribe to.
        /// </summary>
        [CanBeNull]
        public IObservable<Unit> UpgradeStorageHyperlink => _upgradeStorageHyperlink?.AsObservable();

        /// <summary>
        /// The disposing path releases the subscription scope and three of the subviews. The fields
        /// are cleared on either path.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
                _storageCircle?.Dispose();
                _storageLabel?.Dispose();
                _storageDetails?.Dispose();
            }

            _scope = null;
            _storageCircle = null;
            _storageLabel = null;
            _storageDetails = null;
            base.Dispose(disposing);
        }
    }
}
