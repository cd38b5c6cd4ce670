/*
 * Holds the first-run setup window's current page and, for each page, up to three actions
 * (primary, secondary, hyperlink) that the view calls through OnPrimaryAction and its siblings.
 * CreateAsync checks its inputs, builds the state with a start page picked from the window source,
 * waits up to three seconds for account info to arrive, and only then builds the page table,
 * because whether the folder page leads to Upsell or finishes depends on HasPlans at that moment.
 * Each action records a business metric and then either changes Page, which also raises a change
 * notice for PageDetail, or calls the completion callback with a done flag and the screen to show
 * next.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.Helpers;
using JetBrains.Annotations;
using Serilog.Events;

namespace Amazon.CloudDrive.UI.FtueWindow
{
    public sealed class FtueState : ReactiveLiteObject
    {
        /// <summary>
        /// Upper bound on the wait for a first account-info timestamp; once it passes, setup goes
        /// on without one.
        /// </summary>
        private const int AccountInfoWaitTimeInSeconds = 3;

        /// <summary>
        /// The constructor writes this field directly, so no property-change notice is raised while
        /// the object is being built.
        /// </summary>
        private FtuePage _page;
        private readonly IAccountInfo _accountInfo;
        /// <summary>
        /// Receives whether setup was finished and the next screen: the Done actions pass true with
        /// Backup, Skip passes false with Backup, and DownloadDriveFolders passes false with
        /// FolderPicker.
        /// </summary>
        private readonly Action<bool, Screen> _onCompleted;

        /// <summary>
        /// Alive only until the first usable timestamp or an error arrives; both callbacks dispose
        /// it and set it back to null.
        /// </summary>
        private IDisposable _accountInfoSubscription;

        /// <summary>
        /// The returned task completes only after the account-info wait and SetupPages have both
        /// run, so Pages stays empty until it is awaited.
        /// </summary>
        public static Task<FtueState> CreateAsync(Action<bool, Screen> onCompleted, bool defaultFoldersAvailable, FtueWindowSource source, ISchedulers schedulers, [NotNull] IAccountInfo _accountInfo)
        {
            if (onCompleted == null)
            {
                throw new ArgumentNullException(nameof(onCompleted), "[NullGuard] onCompleted is null.");
            }
            if (schedulers == null)
            {
                throw new ArgumentNullException(nameof(schedulers), "[NullGuard] schedulers is null.");
            }
            if (_accountInfo == null)
            {
                throw new ArgumentNullException(nameof(_accountInfo), "[NullGuard] _accountInfo is null.");
            }


            var state = new FtueState(onCompleted, source, _accountInfo);

            // A null task from InitializeAsync is turned into an InvalidOperationException, so
            // callers never await null.
            return state.InitializeAsync(schedulers) ?? throw new InvalidOperationException("[NullGuard] Return value of method 'System.Threading.Tasks.Task`1<Amazon.CloudDrive.UI.FtueWindow.FtueState> Amazon.CloudDrive.UI.FtueWindow.FtueState::CreateAsync(System.Action`2<System.Boolean,Amazon.CloudDrive.UI.DriveWindow.Screen>,System.Boolean,Amazon.CloudDrive.UI.FtueWindow.FtueWindowSource,Amazon.CloudDrive.ISchedulers,Amazon.CloudDrive.IAccountInfo)' is null.");
        }

        public FtuePage Page
        {
            get => _page;
            set
            {
                // Raises the Page change notice only when the value actually differs.
                this.RaiseAndSetIfChanged(ref _page, value);
                // PageDetail is computed from Page, so its change notice is raised on every set,
                // even when Page did not change.
                this.RaisePropertyChanged(nameof(PageDetail));
            }
        }

        /// <summary>
        /// A page with no entry throws KeyNotFoundException here, for example before SetupPages has
        /// run.
        /// </summary>
        [CanBeNull]
        public FtuePageDetail PageDetail => Pages[Page];

        public IDictionary<FtuePage, FtuePageDetail> Pages { get; }

        /// <summary>
        /// The null-conditional calls make pages with no action here, such as Upsell, ignore the
        /// click.
        /// </summary>
        public void OnPrimaryAction()
        {
            PageDetail?.PrimaryAction?.Execute();
        }

        public void OnSecondaryAction()
        {
            PageDetail?.SecondaryAction?.Execute();
        }

        public void OnHyperlinkAction()
        {
            PageDetail?.HyperlinkAction?.Execute();
        }

        private void SetupPages()
        {
            // On Welcome, Next opens the folder page, the secondary button opens BulkDownload, and
            // the hyperlink skips setup.
            Pages[FtuePage.Welcome] = new FtuePageDetail(
                FtueAction.Create(ConfigureAnyFoldersAction, Strings.clouddrive_desktop_ftuewindow_welcomepage_next),
                GetSecondaryActionForWelcomePage(),
                FtueAction.Create(SkipAction, Strings.clouddrive_desktop_ftuewindow_welcomepage_skipsetup)
            );

            // When the account has no plans, Next on the folder page leads to Upsell; otherwise
            // Done finishes setup with the Backup screen.
            if (ShouldShowUpsellView)
            {
                Pages[FtuePage.ConfigureAnyFolders] = new FtuePageDetail(
                    FtueAction.Create(ConfigureAnyFoldersNextAction, Strings.clouddrive_desktop_ftuewindow_welcomepage_next),
                    null,
                    null
                );
            }
            else
            {
                Pages[FtuePage.ConfigureAnyFolders] = new FtuePageDetail(
                    FtueAction.Create(ConfigureAnyFoldersDoneAction, Strings.clouddrive_desktop_ftuewindow_configuredefaultfolderspage_done),
                    null,
                    null
                );
            }

            // Downloading finishes the window and opens the folder picker; continuing sends the
            // user back to Welcome.
            Pages[FtuePage.BulkDownload] = new FtuePageDetail(
                FtueAction.Create(DownloadDriveFolders, Strings.clouddrive_desktop_ftuewindow_bulkdownload_download_folders),
                FtueAction.Create(ContinueToSetup, Strings.clouddrive_desktop_ftuewindow_bulkdownload_continue_to_upload),
                null
            );

            // Upsell has no actions at all, so all three On…Action methods do nothing on this
            // page.
            Pages[FtuePage.Upsell] = new FtuePageDetail(
                null,
                null,
                null
            );
        }

        private void ConfigureFoldersDoneAction(object a)
        {
            App.AddBusinessMetric(BusinessMetrics.Done, 1, "FTUE", "FolderSelect");
            _onCompleted(true, Screen.Backup);
        }

        private void ConfigureAnyFoldersDoneAction(object a)
        {
            App.AddBusinessMetric(BusinessMetrics.Done, 1, "FTUE", "FolderSelectAnyFolders");
            _onCompleted(true, Screen.Backup);
        }

        private void ConfigureAnyFoldersNextAction(object a)
        {
            App.AddBusinessMetric(BusinessMetrics.Next, 1, "FTUE", "FolderSelectAnyFolders");
            Page = FtuePage.Upsell;
        }

        private void SkipAction(object a)
        {
            App.AddBusinessMetric(BusinessMetrics.Skip, 1, "FTUE", "Welcome");
            _onCompleted(false, Screen.Backup);
        }

        private void ConfigureAnyFoldersAction(object a)
        {
            App.AddBusinessMetric(BusinessMetrics.Next, 1, "FTUE", "Welcome");
            App.AddBusinessMetric(BusinessMetrics.ScreenView, 1, "FTUE", "FolderSelectAnyFolders");
            Page = FtuePage.ConfigureAnyFolders;
        }

        private void ContinueToSetup(object a)
        {
            App.AddBusinessMetric(BusinessMetrics.ContinueToSetUp, 1, "FTUE", "BulkDownload");
            Page = FtuePage.Welcome;
        }

        private void DownloadDriveFolders(object a)
        {
            App.AddBusinessMetric(BusinessMetrics.DownloadDriveFolders, 1, "FTUE", "BulkDownload");
            _onCompleted(false, Screen.FolderPicker);
        }

        private void ShowBulkDownload(object a)
        {
            App.AddBusinessMetric(BusinessMetrics.GoToBulkDownloadPage, 1, "FTUE", "Welcome");
            Page = FtuePage.BulkDownload;
        }

        /// <summary>
        /// Clears the page table, which drops the actions and their references to this object's
        /// methods.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                Pages?.Clear();
            }

            base.Dispose(disposing);
        }

        private FtueState(Action<bool, Screen> onCompleted, FtueWindowSource source, IAccountInfo accountInfo)
        {
            Pages = new Dictionary<FtuePage, FtuePageDetail>();
            _onCompleted = onCompleted;
            _accountInfo = accountInfo;

            // A source not listed here leaves _page at FtuePage's default value.
            switch (source)
            {
                case FtueWindowSource.FirstTimeOpened:
                    _page = FtuePage.Welcome;
                    break;
                case FtueWindowSource.GetStarted:
                    _page = FtuePage.ConfigureAnyFolders;
                    break;
                case FtueWindowSource.Upsell:
                    _page = FtuePage.Upsell;
                    break;
            }
        }

        /// <summary>
        /// True when the account has no plans; it is read in SetupPages, after the account-info
        /// wait.
        /// </summary>
        private bool ShouldShowUpsellView => !_accountInfo.HasPlans;

        private async Task<FtueState> InitializeAsync(ISchedulers schedulers)
        {
            // Must finish before SetupPages so that HasPlans reflects loaded data. Because of
            // ConfigureAwait(false), SetupPages may run on a thread-pool thread.
            await SubscribeChangesToAccountInfo(schedulers).ConfigureAwait(false);
            SetupPages();
            return this;
        }

        private async Task SubscribeChangesToAccountInfo(ISchedulers schedulers)
        {
            TaskCompletionSource<bool> signal = new TaskCompletionSource<bool>();
            // StartWith emits the current timestamp first and then any changes follow. The first
            // non-null one ends the sequence, and Timeout turns a three-second silence, measured
            // on the time-based scheduler, into an error. Callbacks run on the task-pool
            // scheduler.
            _accountInfoSubscription = _accountInfo.ObservableForPropertyValue(x => x.AccountInfoLastUpdated)
                .StartWith(_accountInfo.AccountInfoLastUpdated)
                .Where(x => x.HasValue)
                .Take(1)
                .Timeout(TimeSpan.FromSeconds(AccountInfoWaitTimeInSeconds), schedulers.TimeBasedScheduler)
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(_ =>
                {
                    // The null-conditional covers a callback that runs while the field is still
                    // unset or already cleared.
                    _accountInfoSubscription?.Dispose();
                    _accountInfoSubscription = null;
                    // TrySetResult rather than SetResult, so a second signal cannot throw.
                    signal.TrySetResult(true);
                },
                e =>
                {
                    // A timeout lands here as well. It is logged and the wait is released with
                    // false, and InitializeAsync goes on either way because the result is never
                    // read.
                    App.Logger.Error(e, "Failed to load account info");
                    _accountInfoSubscription?.Dispose();
                    _accountInfoSubscription = null;
                    signal.TrySetResult(false);
                });

            await signal.Task.ConfigureAwait(false);
        }

        private FtueAction GetSecondaryActionForWelcomePage()
        {
            // The ScreenView metric is recorded each time this runs, which is while SetupPages
            // builds the Welcome entry, not when the page is seen.
            App.AddBusinessMetric(BusinessMetrics.ScreenView, 1, "FTUE", "SeenBulkDownloadButtonOnWelcomePage");
            return FtueAction.Create(ShowBulkDownload, Strings.clouddrive_desktop_ftuewindow_welcomepage_bulkdownload);
        }
    }
}
