/*
 * Runs the first-run setup window. It builds the page state, the default Pictures and Movies
 * folder options and two link commands, and records health and business metrics as pages open and
 * as choices are made. The constructor starts a background task that waits for account info. If
 * the info is already loaded it is applied at once. Otherwise two subscriptions watch the same
 * observable: one applies the update, and one fails after three seconds, and whichever runs first
 * disposes the other. Closing goes through CloseAction, which sets the drive window's start
 * screen, starts OnFtueCompleted when setup finished, and publishes a close intent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Resources;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Schedules;
using Amazon.CloudDrive.Services.Weblab;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.UI.UpsellWindow;
using JetBrains.Annotations;
using Serilog;

namespace Amazon.CloudDrive.UI.FtueWindow
{
  [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
  public sealed class FtueAction
  {
    [CanBeNull]
    public ICommand Action { get; private set; }

    [CanBeNull]
    public string ActionString { get; private set; }

    [CanBeNull]
    public string ActionImageName { get; private set; }

    /// <summary>
    /// Wraps the delegate in a DelegateCommand. The label is kept only when it is non-empty and an
    /// action exists, while the image name is always kept. For example, Create(null, "Next", "img")
    /// gives a null Action, a null ActionString and the image name "img".
    /// </summary>
    public static FtueAction Create(Action<object> action = null, string actionString = null,
        string actionImagename = null)
    {
      var ftueAction = new FtueAction
      {
        Action = action == null ? null : new DelegateCommand(action),
        ActionString = string.IsNullOrEmpty(actionString) || action == null ? null : actionString,
        ActionImageName = actionImagename
      };
      return ftueAction ??
             throw new InvalidOperationException(
                 $"[NullGuard] Return value of method '{typeof(FtueAction)} {typeof(FtueAction).FullName}::Create(System.Action`1<System.Object>,System.String,System.String)' is null.");
    }

    /// <summary>
    /// Passes a null command parameter and does nothing when no action was supplied.
    /// </summary>
    public void Execute() => Action?.Execute(null);
  }

  [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
  public sealed class FtuePageDetail
  {
    /// <summary>
    /// Groups up to three optional actions, and any of them may be null.
    /// </summary>
    public FtuePageDetail(FtueAction primaryAction = null, FtueAction secondaryAction = null,
        FtueAction hyperlinkAction = null)
    {
      PrimaryAction = primaryAction;
      SecondaryAction = secondaryAction;
      HyperlinkAction = hyperlinkAction;
    }

    [CanBeNull]
    public FtueAction PrimaryAction { get; }

    [CanBeNull]
    public FtueAction SecondaryAction { get; }

    [CanBeNull]
    public FtueAction HyperlinkAction { get; }
  }

  public class FtueWindowViewModel : ReactiveLiteObject
  {
    /// <summary>
    /// Seconds the account-info observable may go without a non-null value before
    /// OnAccountInfoError runs and the fetching flag is cleared.
    /// </summary>
    private const int AccountInfoWaitTimeInSeconds = 3;
    /// <summary>
    /// This tag and the page names below are passed as the tag and context arguments of business
    /// metrics.
    /// </summary>
    public const string EventTag = "FTUE";
    public const string WelcomePage = "Welcome";
    public const string SeenBulkDownloadButtonOnWelcomePage = "SeenBulkDownloadButtonOnWelcomePage";
    public const string FolderSelectPage = "FolderSelect";
    public const string FolderSelectPageAnyFolders = "FolderSelectAnyFolders";
    public const string BulkDownloadPage = "BulkDownload";
    public const string UpsellPage = "UpgradeStorageWebView";

    private readonly IEventService _eventService;
    private readonly IAccountInfo _accountInfo;
    private readonly IBackupScannerService _backupScannerService;
    private readonly IDriveWindowService _driveWindowService;
    private readonly UpsellWindowViewModel _upsellWindowViewModel;
    private readonly FtueFolderListViewModel _ftueFolderListViewModel;
    private readonly IRemoteExperimentHelper _remoteExperimentHelper;
    private readonly IAppSettings _appSettings;
    private readonly FtueWindowSource _source;
    private readonly IBusinessMetricService _businessMetricService;
    private readonly IHealthMetricService _healthMetricService;
    /// <summary>
    /// Starts true in the constructor and is cleared on the main thread by either the update path
    /// or the timeout path.
    /// </summary>
    private bool _isFetchingAccountInfo;

    // Observables for subscription clean
    private IDisposable _accountInfoSubscription;
    /// <summary>
    /// Holds the Timeout subscription, which only has an error handler, so it only ever ends the
    /// wait by failing.
    /// </summary>
    private IDisposable _accountInfoTimeoutSubscription;
    public ICommand LearnMoreAboutPhotosCommand { get; }
    public ICommand LearnMoreAboutDriveDeprecationCommand { get; }

    public FtueWindowViewModel(IEventService eventService, IFolderManager folderManager, IAccountInfo accountInfo,
        IBackupScannerService backupScannerService, LaunchCloudDriveLinkCommand launchLinkCommand,
        ISchedulers schedulers, FtueWindowSource source, IDriveWindowService driveWindowService,
        LaunchCloudDriveLinkCommand launchLinkDriveDeprecationCommand,
        UpsellWindowViewModel upsellWindowViewModel, IRemoteExperimentHelper remoteExperimentHelper,
        IAppSettings appSettings, IBusinessMetricService businessMetricService,
        IHealthMetricService healthMetricService, FtueFolderListViewModel ftueFolderListViewModel)
    {
      if (eventService == null)
        throw new ArgumentNullException(nameof(eventService), "[NullGuard] eventService is null.");
      if (folderManager == null)
        throw new ArgumentNullException(nameof(folderManager), "[NullGuard] folderManager is null.");
      if (accountInfo == null)
        throw new ArgumentNullException(nameof(accountInfo), "[NullGuard] accountInfo is null.");
      if (backupScannerService == null)
        throw new ArgumentNullException(nameof(backupScannerService), "[NullGuard] backupScannerService is null.");
      if (launchLinkCommand == null)
        throw new ArgumentNullException(nameof(launchLinkCommand), "[NullGuard] launchLinkCommand is null.");
      if (schedulers == null)
        throw new ArgumentNullException(nameof(schedulers), "[NullGuard] schedulers is null.");
      if (driveWindowService == null)
        throw new ArgumentNullException(nameof(driveWindowService), "[NullGuard] driveWindowService is null.");
      if (launchLinkDriveDeprecationCommand == null)
        throw new ArgumentNullException(nameof(launchLinkDriveDeprecationCommand), "[NullGuard] launchLinkDriveDeprecationCommand is null.");
      if (upsellWindowViewModel == null)
        throw new ArgumentNullException(nameof(upsellWindowViewModel), "[NullGuard] upsellWindowViewModel is null.");
      if (remoteExperimentHelper == null)
        throw new ArgumentNullException(nameof(remoteExperimentHelper), "[NullGuard] remoteExperimentHelper is null.");
      if (appSettings == null)
        throw new ArgumentNullException(nameof(appSettings), "[NullGuard] appSettings is null.");
      if (businessMetricService == null)
        throw new ArgumentNullException(nameof(businessMetricService), "[NullGuard] businessMetricService is null.");
      if (healthMetricService == null)
        throw new ArgumentNullException(nameof(healthMetricService), "[NullGuard] healthMetricService is null.");
      if (ftueFolderListViewModel == null)
        throw new ArgumentNullException(nameof(ftueFolderListViewModel),
            "[NullGuard] ftueFolderListViewModel is null.");

      // Set before the background account-info task starts, so the flag reads as fetching from the
      // moment the view model exists.
      _isFetchingAccountInfo = true;
      _source = source;
      _driveWindowService = driveWindowService;
      _upsellWindowViewModel = upsellWindowViewModel;
      _eventService = eventService;
      _accountInfo = accountInfo;
      _backupScannerService = backupScannerService;
      _remoteExperimentHelper = remoteExperimentHelper;
      _appSettings = appSettings;
      _businessMetricService = businessMetricService;
      _healthMetricService = healthMetricService;
      _ftueFolderListViewModel = ftueFolderListViewModel;

      // Recorded once for every view model that is built.
      _healthMetricService.AddHealthMetric(HealthMetrics.Ftue.ShouldShowFolderSelectAnyFoldersPage, 1);
      Pictures = new DefaultFolderViewModel(folderManager, FolderType.Pictures);
      Movies = new DefaultFolderViewModel(folderManager, FolderType.Videos);
      // Pictures and Movies must already exist here, because DefaultFoldersAvailable reads them
      // and is passed as a bool value taken at this moment. The task is blocked on with .Result,
      // so State is non-null before the Page subscription below is made.
      State = FtueState.CreateAsync(CloseAction, DefaultFoldersAvailable, source, schedulers, _accountInfo).Result;
      // Page changes are marshalled to the main scheduler before the page-open metric is recorded,
      // and the metric uses the current State.Page.
      State.ObservableForPropertyValue(s => s.Page)
            .ObserveOn(schedulers.MainThreadScheduler)
            .Subscribe(a => FireFtuePageOpenMetrics(State.Page));
      
      // Records a Learn metric tagged with the Welcome page, then opens the web photos link.
      LearnMoreAboutPhotosCommand = new DelegateCommand(_ => {
          _businessMetricService.AddBusinessMetric(BusinessMetrics.Learn, 1, EventTag, FtueWindowViewModel.WelcomePage);
            launchLinkCommand.Execute(CloudDriveLink.WebPhotos);
      });

      // Records a LearnDeprecationDrive metric tagged with the BulkDownload page, then opens the
      // deprecation info link through its own link command.
      LearnMoreAboutDriveDeprecationCommand = new DelegateCommand(_ =>
      {
          _businessMetricService.AddBusinessMetric(BusinessMetrics.LearnDeprecationDrive, 1, EventTag, BulkDownloadPage);
            launchLinkDriveDeprecationCommand.Execute(CloudDriveLink.CloudDriveDeprecationInfo);
      });
      
      // The page strings are set here, and only here, through their private setters.
      ConfigureAnyFoldersPageStrings();
      // No need to wait for account info updates
      Task.Run(() => SubscribeChangesToAccountInfo(schedulers));
    }

    public bool IsFetchingAccountInfo
    {
      get => _isFetchingAccountInfo;
      private set => RaiseAndSetIfChanged(ref _isFetchingAccountInfo, value);
    }

    /// <summary>
    /// When completed is false, no backups are created, but the start screen is still set and the
    /// close intent is still published. The start screen defaults to Screen.Backup.
    /// </summary>
    private void CloseAction(bool completed, Screen initialScreen = Screen.Backup)
    {
      if (completed)
      {
        //when FTUE window close we should make sure the selected folders are scanned for new files.
        Task.Run(OnFtueCompleted).ObserveFaults();
      }

      // Indicates which screen of the DriveWindow to launch, if at all
      _driveWindowService.InitialScreen = initialScreen;
      // The start screen is already assigned when the intent is published.
      _eventService.Publish(new CloseFtueWindowIntent(completed));
    }

    public FtueState State { get; }
    public DefaultFolderViewModel Pictures { get; }
    public DefaultFolderViewModel Movies { get; }

    public string DefaultFoldersHeader { get; private set; }
    public string DefaultFoldersSubHeader { get; private set; }
    public string NoFolderSelectedText { get; private set; }
    public string AddMoreFoldersButtonText { get; private set; }

    public UpsellWindowViewModel UpsellWindowViewModel => _upsellWindowViewModel;
    public FtueFolderListViewModel FtueFolderListViewModel => _ftueFolderListViewModel;
    /// <summary>
    /// True when either default folder reports itself available. A null folder counts as
    /// unavailable.
    /// </summary>
    public bool DefaultFoldersAvailable => Pictures?.Available == true || Movies?.Available == true;
    public bool IsPrimeUser => _accountInfo.HasPrimeBenefit;

    /// <summary>
    /// Creates and scans the backup folders chosen by the user.
    /// </summary>
    public async Task OnFtueCompleted()
    {
      var scheduledBackupsTasks = new List<Task>();
      // This is a lazy sequence, so Count() below enumerates it once and the foreach enumerates it
      // again. When the folder list view model is null, the metric records 0 and the method
      // returns.
      var folderPaths = _ftueFolderListViewModel?.ScheduledFolderList.Select(x => x.Path);
      _businessMetricService.AddBusinessMetric(BusinessMetrics.NumOfFoldersAddedInFTUE, folderPaths?.Count() ?? 0, EventTag, FolderSelectPageAnyFolders);
      if (folderPaths == null)
        return;

      //create and scan only the default scheduled backup folders.
      foreach (var folder in folderPaths)
      {
        // Empty paths get no backup task, but they are still compared with the Pictures and Movies
        // paths.
        if (!string.IsNullOrEmpty(folder))
          scheduledBackupsTasks.Add(_backupScannerService.CreateAndScanDefaultBackup(folder));
        // Each scheduled path that equals the Pictures path adds one Pictures metric, so a
        // duplicated path counts twice.
        if (folder == Pictures.Path)
        {
            _businessMetricService.AddBusinessMetric(BusinessMetrics.Pictures, 1, EventTag, FolderSelectPageAnyFolders);
        }

        if (folder == Movies.Path)
        {
            _businessMetricService.AddBusinessMetric(BusinessMetrics.Movies, 1, EventTag, FolderSelectPageAnyFolders);
        }
      }

      // The Completed health metric is recorded only after every scan task finishes. If any task
      // faults, WhenAll throws and the metric is skipped. CloseAction wraps this task in
      // ObserveFaults.
      await Task.WhenAll(scheduledBackupsTasks);
      _healthMetricService.AddHealthMetric(HealthMetrics.Ftue.Completed, 1);
    }

    private void SubscribeChangesToAccountInfo(ISchedulers schedulers)
    {
      // Info counts as already loaded when the timestamp has a value other than MinValue. In that
      // case the handler runs directly and no subscriptions are made.
      if (_accountInfo.AccountInfoLastUpdated.HasValue && _accountInfo.AccountInfoLastUpdated != DateTimeOffset.MinValue)
      {
        OnAccountInfoUpdated(_accountInfo.AccountInfoLastUpdated);
        return;
      }

      // Null timestamps are filtered out, and callbacks run on the task pool scheduler.
      var ftueMonitor = _accountInfo
                        .ObservableForPropertyValue(x => x.AccountInfoLastUpdated)
                        .Where(x => x.HasValue)
                        .ObserveOn(schedulers.TaskpoolScheduler);

      // Timeout raises an error if no value arrives within AccountInfoWaitTimeInSeconds.
      // Subscribing to ftueMonitor twice creates two separate subscriptions to the source.
      _accountInfoTimeoutSubscription = ftueMonitor
                                          .Timeout(TimeSpan.FromSeconds(AccountInfoWaitTimeInSeconds))
                                          .SubscribeOnError(OnAccountInfoError);
      // The first value arriving through this subscription runs OnAccountInfoUpdated, which
      // disposes both subscriptions.
      _accountInfoSubscription = ftueMonitor.Subscribe(OnAccountInfoUpdated);
    }

    /// <summary>
    /// Disposes the update subscription so a value arriving later cannot change the Pictures
    /// selection, logs the failure, and clears the fetching flag on the main thread.
    /// </summary>
    private void OnAccountInfoError(Exception e)
    {
      _accountInfoSubscription?.Dispose();
      App.Logger.Error(e, "Failed to load account info");
      InvokeOnMainThread(() => IsFetchingAccountInfo = false);
    }

    private void OnAccountInfoUpdated(DateTimeOffset? dto)
    {
      try
      {
        InvokeOnMainThread(() =>
        {
          // Update the selection only if we have the account info
          if (dto != null)
          {
            // Pictures is preselected when the account has the Prime benefit or unlimited photos
            // enabled. Movies is left unchanged.
            Pictures.Selected = _accountInfo.HasPrimeBenefit || _accountInfo.IsUnlimitedPhotosFeatureEnabled;
          }

          // The flag is cleared even when dto is null.
          IsFetchingAccountInfo = false;
        });
      }
      finally
      {
        // after completing on a happy-path, cleanup remaining timeout subscription
        _accountInfoTimeoutSubscription?.Dispose();
        _accountInfoTimeoutSubscription = null;
        _accountInfoSubscription?.Dispose();
        _accountInfoSubscription = null;
      }
    }

    private void ConfigureAnyFoldersPageStrings()
    {
      NoFolderSelectedText = Strings.clouddrive_desktop_ftuewindow_configureanyfolderspage_nofoldersselected;
      AddMoreFoldersButtonText = Strings.clouddrive_desktop_ftuewindow_configureanyfolderspage_addmorefolders;
      DefaultFoldersHeader = Strings.clouddrive_desktop_ftuewindow_configureanyfolderspage_header;
      // The sub-header uses the resource that ends in _mac.
      DefaultFoldersSubHeader = Strings.clouddrive_desktop_ftuewindow_configureanyfolderspage_subheader_mac;
    }

    /// <summary>
    /// Only four page values produce a metric. Any other page returns without recording anything.
    /// </summary>
    private void FireFtuePageOpenMetrics(FtuePage page)
    {
      switch (page)
      {
        case FtuePage.Welcome:
          _healthMetricService.AddHealthMetric(HealthMetrics.Ftue.WelcomePageOpen, 1);
          break;
        case FtuePage.ConfigureAnyFolders:
          _healthMetricService.AddHealthMetric(HealthMetrics.Ftue.FolderSelectAnyFoldersPageOpen, 1);
          break;
        case FtuePage.BulkDownload:
          _healthMetricService.AddHealthMetric(HealthMetrics.Ftue.BulkDownloadPageOpen, 1);
          break;
        case FtuePage.Upsell:
          _healthMetricService.AddHealthMetric(HealthMetrics.Ftue.UpsellPageOpen, 1);
          break;
        default:
          return;
      }
    }

    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    protected override void Dispose(bool disposing)
    {
      // Subscriptions, State and the folder view models are disposed only when disposing is true,
      // but the subscription fields are set to null in both cases.
      if (disposing)
      {
        // Dispose any remaining subscriptions if disposing 
        _accountInfoTimeoutSubscription?.Dispose();
        _accountInfoSubscription?.Dispose();
        State?.Dispose();
        Pictures?.Dispose();
        Movies?.Dispose();
      }
      
      // Always null out observable subscriptions
      _accountInfoTimeoutSubscription = null;
      _accountInfoSubscription = null;

      base.Dispose(disposing);
    }
  }
}
