/*
 * Backs a cloud drive folder picker. It fetches node branches from the node service, pulls the
 * latest changes with a three-second cap, and decides from account usage whether the non-media
 * filter checkbox is shown. Refreshing is set true around each awaited fetch and false after it,
 * and every notifying property raises a change only when its value differs. The first
 * get-changes-completed event starts background size calculations for the selected branch's nodes.
 * Dispose ends that event subscription, and the metric methods count checkbox views and toggles.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.CloudDrive.Workers;
using Amazon.CloudDrive.Services.Events;
using NullGuard;
using ReactiveUI;
using Serilog.Events;
using System;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace Amazon.CloudDrive.Services.CloudDrive.Model
{
    public class CloudDrivePickerViewModel : ReactiveLiteObject
    {
        private readonly INodeService _nodeService;
        private readonly ICloudDriveChangesService _changesService;
        private readonly IAppStatus _appStatus;
        private readonly IAppSettings _appSettings;
        private readonly IBusinessMetricService _businessMetricService;
        private readonly IDisposable _getChangesEventSubscription;
        /// <summary>
        /// Caps how long Refresh waits on the changes fetch; once three seconds pass, Refresh
        /// clears Refreshing and returns while the fetch itself may still be running.
        /// </summary>
        private static readonly TimeSpan MaximumLoadTime = TimeSpan.FromSeconds(3);
        private string _selectedNodeId;
        private Node _node;
        /// <summary>
        /// Network status as sampled at construction or by the latest RefreshNetwork or Refresh
        /// call, not a live reading.
        /// </summary>
        private bool _wasNetworkAvailable;
        private bool _refreshing;
        private bool _onlyNonMedia;
        private bool _showNonMediaFilterCheckbox;
        private readonly IAccountInfo _accountInfo;
        private readonly IAccountService _accountService;

        /// <summary>
        /// Every dependency is required; any null argument throws before a single field is set.
        /// </summary>
        public CloudDrivePickerViewModel(INodeService nodeService, ICloudDriveChangesService changesService,
            IAppStatus appStatus, IObservable<ICloudDriveEvent> cloudDriveEvents, IAppSettings appSettings,
            IBusinessMetricService businessMetricService, IAccountInfo accountInfo, IAccountService accountService)
        {
            if (nodeService == null) throw new ArgumentNullException(nameof(nodeService));
            if (changesService == null) throw new ArgumentNullException(nameof(changesService));
            if (appStatus == null) throw new ArgumentNullException(nameof(appStatus));
            if (cloudDriveEvents == null) throw new ArgumentNullException(nameof(cloudDriveEvents));
            if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));
            if (businessMetricService == null) throw new ArgumentNullException(nameof(businessMetricService));
            if (accountInfo == null) throw new ArgumentNullException(nameof(accountInfo));
            if (accountService == null) throw new ArgumentNullException(nameof(accountService));
            _nodeService = nodeService;
            _changesService = changesService;
            _appStatus = appStatus;
            _appSettings = appSettings;
            _businessMetricService = businessMetricService;
            _accountInfo = accountInfo;
            _accountService = accountService;
            WasNetworkAvailable = appStatus.IsNetworkAvailable;

            // Take(1) lets only the first get-changes-completed event trigger resizing; the
            // subscription is kept so Dispose can end it if that event never arrives.
            _getChangesEventSubscription = cloudDriveEvents.OfType<CloudDriveGetChangesStartCompletedEvent>()
                .Take(1)
                .Subscribe(_ => ResizePathNodes());
        }

        /// <summary>
        /// A null nodeId throws ArgumentNullException before Refreshing changes; otherwise
        /// Refreshing stays true for the duration of the node service fetch.
        /// </summary>
        public async Task<NodeBranch> GetNodeBranch([AllowNull] string nodeId)
        {
            if (nodeId == null) throw new ArgumentNullException(nameof(nodeId));

            Refreshing = true;
            var branch = await _nodeService.GetNodeBranch(nodeId).ConfigureAwait(false);
            Refreshing = false;
            // A null branch from the service becomes an InvalidOperationException, so callers
            // never receive null.
            return branch ?? throw new InvalidOperationException();
        }

        public async Task<NodeBranch> GetRootBranch()
        {
            Refreshing = true;
            var branch = await _nodeService.GetRootBranch().ConfigureAwait(false);
            Refreshing = false;
            return branch ?? throw new InvalidOperationException();
        }


        /// <summary>
        /// Starts a size calculation for every node of SelectedNodeBranch and hands each task to
        /// InBackground rather than awaiting it; nothing happens when SelectedNodeBranch is null.
        /// </summary>
        private void ResizePathNodes()
        {
            SelectedNodeBranch?.ToList().ForEach(node => _nodeService.CalculatePathNodeSize(node).InBackground());
        }

        public bool WasNetworkAvailable
        {
            get { return _wasNetworkAvailable; }
            set { this.RaiseAndSetIfChanged(ref _wasNetworkAvailable, value); }
        }

        public void RefreshNetwork()
        {
            WasNetworkAvailable = _appStatus.IsNetworkAvailable;
        }

        public async Task Refresh()
        {
            // The network status is recorded even when the fetch below is skipped.
            WasNetworkAvailable = _appStatus.IsNetworkAvailable;

            // While cold booting or offline, no fetch runs and Refreshing is left untouched.
            if (!_appStatus.IsColdBooting && _appStatus.IsNetworkAvailable)
            {
                Refreshing = true;
                // Task.WhenAny finishes when either task ends and does not rethrow a fault from
                // GetLatestChanges, so a failed fetch still just clears Refreshing.
                await Task.WhenAny(_changesService.GetLatestChanges(),
                        Task.Delay(MaximumLoadTime))
                    .ConfigureAwait(false);
                Refreshing = false;
            }
        }

        public async Task RefreshShowNonMediaFilterCheckbox()
        {
            var timeout = TimeSpan.FromSeconds(3);
            // Both flags are reset first, so a disabled feature, or an account without non-media
            // files, leaves the filter off and the checkbox hidden.
            OnlyNonMedia = false;
            ShowNonMediaFilterCheckbox = false;
            if (!_appSettings.ShowNonMediaFilterCheckbox)
            {
                return; // Don't update if feature is disabled
            }
            Refreshing = true;
            // The usage update gets the same three-second cap as Refresh.
            await Task.WhenAny(_accountService.UpdateUsageInfo(),
                    Task.Delay(timeout))
                .ConfigureAwait(false);
            // The setting is checked again after the wait. If the usage update has not finished,
            // this reads whatever UsageByTypesInfo already holds.
            ShowNonMediaFilterCheckbox = _appSettings.ShowNonMediaFilterCheckbox && _accountInfo.UsageByTypesInfo.HasNonMediaFiles;
            if (ShowNonMediaFilterCheckbox)
            {
                // if the account has non-media files we should show the checkbox
                RecordCheckboxSeenMetrics();
            }
            Refreshing = false;
        }

        public bool Refreshing
        {
            get { return _refreshing; }
            set { this.RaiseAndSetIfChanged(ref _refreshing, value); }
        }

        public string SelectedNodeId
        {
            get { return _selectedNodeId; }
            set { this.RaiseAndSetIfChanged(ref _selectedNodeId, value); }
        }

        public Node Node
        {
            get { return _node; }
            set { this.RaiseAndSetIfChanged(ref _node, value); }
        }

        /// <summary>
        /// Unlike the properties above, these two raise no change notification when set.
        /// </summary>
        public string SelectLocationText { get; set; }

        public NodeBranch SelectedNodeBranch { get; set; }

        public bool OnlyNonMedia
        {
            get { return _onlyNonMedia; }
            set { this.RaiseAndSetIfChanged(ref _onlyNonMedia, value); }
        }

        public bool ShowNonMediaFilterCheckbox
        {
            get { return _showNonMediaFilterCheckbox; }
            set { this.RaiseAndSetIfChanged(ref _showNonMediaFilterCheckbox, value); }
        }

        /// <summary>
        /// Each metric method adds a count of 1 under its own metric, tagged NonMediaCheckbox on
        /// the Downloads page at Information level.
        /// </summary>
        public void RecordCheckboxSeenMetrics()
        {
            _businessMetricService.AddBusinessMetric(BusinessMetrics.SeenCheckbox, 1, EventTag.NonMediaCheckbox.ToString(), PageName.Downloads.ToString(), LogEventLevel.Information);
        }

        public void RecordCheckboxToggleOnMetrics()
        {
            _businessMetricService.AddBusinessMetric(BusinessMetrics.ClickCheckboxOn, 1, EventTag.NonMediaCheckbox.ToString(), PageName.Downloads.ToString(), LogEventLevel.Information);
        }

        public void RecordCheckboxToggleOffMetrics()
        {
            _businessMetricService.AddBusinessMetric(BusinessMetrics.ClickCheckboxOff, 1, EventTag.NonMediaCheckbox.ToString(), PageName.Downloads.ToString(), LogEventLevel.Information);
        }

        /// <summary>
        /// The event subscription is released only on an explicit dispose, before the base class
        /// disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _getChangesEventSubscription.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}
