using System;
using System.Reactive.Disposables;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.Controls;
using Amazon.CloudDrive.UI.Intents;

namespace Amazon.CloudDrive.UI
{
    /// <summary>
    /// The quota usage footer of the status popup: the storage usage of the account and its
    /// upgrade link, which opens the manage-storage page when <c>launchesManageStorage</c> is set.
    /// </summary>
    public class QuotaUsageView : StorageUsageView
    {
        private CompositeDisposable _scope = new CompositeDisposable();

        public QuotaUsageView(IAccountInfo accountInfo, bool launchesManageStorage)
            : base(accountInfo)
        {
            if (launchesManageStorage)
            {
                UpgradeStorageHyperlink?
                    .Subscribe(_ => App.EventService.Publish(new LaunchCloudDriveLinkIntent(CloudDriveLink.ManageStorage)))
                    .WithScope(_scope);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _scope?.Dispose();
            }

            _scope = null;
            base.Dispose(disposing);
        }
    }
}
