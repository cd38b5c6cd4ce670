/*
 * Abstract base for the status text and controls shown beside a backup item. It merges three
 * change sources into one subscription: the cold-boot state, the transfer state, and the stats
 * summary with consecutive repeats removed. Every emission from that subscription calls the
 * subclass's OnStateChanged with the same transfer state. Subclasses respond by calling Update,
 * TogglePauseButton and EnableMenuItem, which write the bindable properties through their private
 * setters. The subscription is created in the constructor and released in Dispose.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Reactive.Linq;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure;
using Amazon.CloudDrive.Infrastructure.State.Transfer;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.UI.Helpers;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackup
{
    public abstract class BackupItemStatusViewModel : ReactiveLiteObject
    {
        /// <summary>
        /// Protected so that subclasses can read the cold-boot state inside OnStateChanged.
        /// </summary>
        protected readonly IColdBootStatus ColdBootStatus;

        protected BackupItemStatusViewModel(IBackupTransferState state, IColdBootStatus coldBootStatus, IAppStatus appStatus)
        {
            WorkersStateMachine = appStatus.WorkersStateMachine;
            ColdBootStatus = coldBootStatus;
            // Any emission from any of the three sources triggers OnStateChanged.
            // DistinctUntilChanged drops a stats summary equal to the one just before it, so an
            // unchanged summary causes no redundant status update.
            _stateChangeSubscriptions = Observable.Merge(ColdBootStatus.ObservableForPropertyValue(s => s.ColdBootState).ToUnit(),
                                                         state.ObservableForPropertyValue(x => x.State).ToUnit(),
                                                        state.ObservableForPropertyValue(s => s.StatsSummary).DistinctUntilChanged().ToUnit())
                                                .Subscribe(_ => OnStateChanged(state));
        }

        [ExcludeFromCodeCoverage]
        protected void Update(string statusText,
                              string statusSubText = null,
                              BackupStatusAlertLevel alertLevel = BackupStatusAlertLevel.Normal,
                              string statusToolTipText = null)
        {
            // The text is upper-cased with invariant culture. A null statusText throws here before
            // any property changes.
            StatusText = statusText.ToUpperInvariant();
            StatusSubText = statusSubText;
            StatusAlertLevel = alertLevel;
            // StatusText is assigned first, so the fallback uses the upper-cased text. For
            // example, Update("Paused") sets both the text and the tooltip to "PAUSED", because a
            // null or empty tooltip falls back to StatusText.
            StatusToolTipText = String.IsNullOrEmpty(statusToolTipText) ? StatusText : statusToolTipText;
        }

        /// <summary>
        /// Receives the transfer state given to the constructor on each merged change.
        /// </summary>
        protected abstract void OnStateChanged(IBackupTransferState state);

        /// <summary>
        /// Both helpers only set a bindable flag; subclasses decide when to call them from
        /// OnStateChanged.
        /// </summary>
        protected void TogglePauseButton(bool visible) => PauseButtonVisible = visible;
        protected void EnableMenuItem(bool enabled) => ScanAndUploadNowItemEnabled = enabled;

        public string StatusText {
            get { return _statusText; }
            private set { this.RaiseAndSetIfChanged(ref _statusText, value); }
        }

        public string StatusToolTipText
        {
            get { return _statusToolTipText; }
            private set { this.RaiseAndSetIfChanged(ref _statusToolTipText, value); }
        }

        [CanBeNull] public string StatusSubText {
            get { return _statusSubText; }
            private set { this.RaiseAndSetIfChanged(ref _statusSubText, value); }
        }

        public BackupStatusAlertLevel StatusAlertLevel {
            get { return _statusAlertLevel; }
            private set { this.RaiseAndSetIfChanged(ref _statusAlertLevel, value); }
        }

        public bool PauseButtonVisible {
            get { return _pauseButtonVisible; }
            private set { this.RaiseAndSetIfChanged(ref _pauseButtonVisible, value); }
        }

        public bool ScanAndUploadNowItemEnabled {
            get { return _scanAndUploadNowItemEnabled; }
            private set { this.RaiseAndSetIfChanged(ref _scanAndUploadNowItemEnabled, value); }
        }

        /// <summary>
        /// Taken once from appStatus at construction and exposed unchanged.
        /// </summary>
        public IWorkersStateMachine WorkersStateMachine { get; }

        [ExcludeFromCodeCoverage]
        protected override void Dispose(bool disposing) {
            // Only an explicit dispose releases the merged subscription, which stops further
            // OnStateChanged calls.
            if (disposing) {
                _stateChangeSubscriptions?.Dispose();
            }
            base.Dispose(disposing);
        }

    #region Private fields
        private string _statusText;
        private string _statusToolTipText;
        private string _statusSubText;
        private BackupStatusAlertLevel _statusAlertLevel;
        private bool _pauseButtonVisible;
        private bool _scanAndUploadNowItemEnabled;

        /// <summary>
        /// Single handle covering all three merged sources.
        /// </summary>
        private readonly IDisposable _stateChangeSubscriptions;

    #endregion
    }
}
