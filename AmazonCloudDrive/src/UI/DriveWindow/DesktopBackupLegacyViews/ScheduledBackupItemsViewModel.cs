/*
 * View model for the items of one scheduled backup, shown either as a flat list or as a drill-down
 * folder tree that an AutoSaveNodeManager builds and keeps. LoadSchedule selects a backup, cancels
 * any earlier reload, rebuilds the node tree from the auto-save database in the background and
 * then applies the display mode. Subscriptions made in the constructor keep the tree current:
 * record commits and deletes for the selected schedule are applied one by one, requery events
 * trigger a full reload, progress events attach to matching nodes, and switching LoadSuspended to
 * true clears everything. Loading starts suspended, so the data-event subscriptions ignore events
 * until the first LoadSchedule call.
 */
using System.Reactive.Disposables;
using Amazon.CloudDrive.Database;
using Amazon.CloudDrive.Database.ManualUpload;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.Services.MultipartUpload;
using Amazon.CloudDrive.UI.Commands;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI.Intents;
using JetBrains.Annotations;
using ReactiveUI;
using Serilog.Events;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reactive.Linq;
using System.Resources;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Input;
using Amazon.CloudDrive.Resources;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews
{
    public class ScheduledBackupItemsViewModel : TransferItemsViewModelBase
    {
        private readonly IAutoSaveDatabase _autoSaveDatabase;
        private readonly IDisposable _scope;
        private readonly AutoSaveNodeManager _manager;
        private readonly IManualUploadDatabase _db;
        private readonly IHealthMetricService _healthMetricService;

        private bool _loadSuspended;
        private bool _isLoading;
        private ScheduledBackupItem _selectedBackup;
        private AutoSaveFolderNode _selectedNode;
        private BackupItemsDisplayMode _displayMode;
        private TransferItemFilter _displayFilter;
        private RangeObservableCollection<AutoSaveNode> _displayNodes;

        private CancellationTokenSource _cts;
        private DriveWindowViewModel _driveWindowViewModel;

        public ScheduledBackupItemsViewModel(
            IAutoSaveDatabase autoSaveDatabase,
            ICustomerSettings customerSettings,
            IBindingOperations bindingOperations,
            IObservable<ICloudDriveEvent> events,
            IObservable<IPerformanceEvent> perfEvents,
            IObservable<IBackupEvent> backupEvents,
            IEventService eventService,
            ISchedulers schedulers,
            IManualUploadDatabase db,
            IPartCoordinator partCoordinator,
            IHealthMetricService healthMetricService) : base(partCoordinator)
        {
            if (!(autoSaveDatabase is not null)) { throw new ArgumentNullException("autoSaveDatabase", "[NullGuard] autoSaveDatabase is null."); }
            if (!(customerSettings is not null)) { throw new ArgumentNullException("customerSettings", "[NullGuard] customerSettings is null."); }
            if (!(bindingOperations is not null)) { throw new ArgumentNullException("bindingOperations", "[NullGuard] bindingOperations is null."); }
            if (!(events is not null)) { throw new ArgumentNullException("events", "[NullGuard] events is null."); }
            if (!(perfEvents is not null)) { throw new ArgumentNullException("perfEvents", "[NullGuard] perfEvents is null."); }
            if (!(backupEvents is not null)) { throw new ArgumentNullException("backupEvents", "[NullGuard] backupEvents is null."); }
            if (!(eventService is not null)) { throw new ArgumentNullException("eventService", "[NullGuard] eventService is null."); }
            if (!(schedulers is not null)) { throw new ArgumentNullException("schedulers", "[NullGuard] schedulers is null."); }
            if (!(db is not null)) { throw new ArgumentNullException("db", "[NullGuard] db is null."); }
            if (!(partCoordinator is not null)) { throw new ArgumentNullException("partCoordinator", "[NullGuard] partCoordinator is null."); }
            if (!(healthMetricService is not null)) { throw new ArgumentNullException("healthMetricService", "[NullGuard] healthMetricService is null."); }
            _autoSaveDatabase = autoSaveDatabase;
            _db = db;
            _healthMetricService = healthMetricService;
            // The parameter must be a BackupItemsDisplayMode or the cast throws; the same mode is
            // ignored, and a new mode is saved to customer settings, after which the DisplayMode
            // subscription in WireEvents calls ApplyDisplayMode.
            ChangeDisplayModeCommand = new DelegateCommand(p =>
            {
                var newDisplayMode = (BackupItemsDisplayMode)p;
                if (DisplayMode == newDisplayMode) { return; }
                DisplayMode = newDisplayMode;
                customerSettings.BackupItemsDisplayMode = DisplayMode;
                EmitDisplayModeSwitchMetrics();
            }, p => true);
            // Navigation reports itself not executable while a reload is in progress.
            NavigationCommand = new DelegateCommand(
                p => Navigate((AutoSaveFolderNode)p),
                p => !IsLoading
            );
            // The schedule id is read from SelectedBackup when the command runs, not when it is
            // created.
            ShowBackupErrorWindowCommand = new DelegateCommand(o => eventService.Publish(new ShowBackupErrorWindowIntent(SelectedBackup.ScheduleId)), _ => true);
            // The command parameter must be a boxed long backup id.
            AddSkippedRecordToQueueCommand = new DelegateCommand(backupId => AddSkippedRecordsToQueue((long)backupId), _ => true);
            _manager = new AutoSaveNodeManager(bindingOperations);
            // Starting suspended makes the Where filters in WireEvents drop progress, record and
            // multipart events until LoadSchedule clears the flag.
            _loadSuspended = true;
            // Display mode and filter are written to the backing fields before WireEvents runs, so
            // these initial values raise no notifications and emit no metrics.
            _displayMode = customerSettings.BackupItemsDisplayMode;
            _displayFilter = TransferItemFilter.All;
            _scope = WireEvents(schedulers, events, perfEvents, backupEvents);
        }

        public static string FlatListButtonTooltipLabel => Strings.clouddrive_desktop_backupdetailsview_flatlist;
        public static string DrillDownButtonTooltipLabel => Strings.clouddrive_desktop_backupdetailsview_drilldown;

        //commands
        public ICommand ChangeDisplayModeCommand { get; }
        public ICommand NavigationCommand { get; }
        public ICommand ShowBackupErrorWindowCommand { get; }
        public ICommand AddSkippedRecordToQueueCommand { get; }
        //properties
        public int ErrorCount => _manager.GetCount(DisplayNodes, item => item.TargetType == TargetType.File && StatusUiToTransferDatabaseMappings.Includes(TransferItemFilter.Failed, item.Status));
        /// <summary>
        /// Both 0 and 1 errors use the singular message; the plural is used only from 2 upward.
        /// </summary>
        public string ErrorBannerMessage => ErrorCount > 1 ? Strings.clouddrive_desktop_errorbannerview_uploaderrorplural : Strings.clouddrive_desktop_errorbannerview_uploaderror;

        public bool LoadSuspended
        {
            get { return _loadSuspended; }
            set { this.RaiseAndSetIfChanged(ref _loadSuspended, value); }
        }

        public bool IsLoading
        {
            get { return _isLoading; }
            set { this.RaiseAndSetIfChanged(ref _isLoading, value); }
        }

        public ScheduledBackupItem SelectedBackup
        {
            get { return _selectedBackup; }
            set { this.RaiseAndSetIfChanged(ref _selectedBackup, value); }
        }

        [CanBeNull]
        public AutoSaveFolderNode SelectedNode
        {
            get { return _selectedNode; }
            set { this.RaiseAndSetIfChanged(ref _selectedNode, value); }
        }

        public BackupItemsDisplayMode DisplayMode
        {
            get { return _displayMode; }
            set { this.RaiseAndSetIfChanged(ref _displayMode, value); }
        }

        public TransferItemFilter DisplayFilter
        {
            get { return _displayFilter; }
            set { this.RaiseAndSetIfChanged(ref _displayFilter, value); }
        }

        public RangeObservableCollection<AutoSaveNode> DisplayNodes
        {
            get => _displayNodes;
            set
            {
                // The reference check runs on the calling thread, but the change notifications,
                // synchronization and field write are marshalled to the main thread.
                if (_displayNodes != value)
                {
                    AppKit.NSApplication.SharedApplication.InvokeOnMainThread(() => {
                        RaisePropertyChanging(nameof(DisplayNodes));
                        // A new collection is synchronized by the manager before it is published;
                        // null skips synchronization and just clears the view.
                        if (value != null) { _manager.Synchronize(value); }
                        _displayNodes = value;
                        RaisePropertyChanged(nameof(DisplayNodes));
                    });
                }
            }
        }

        /// <summary>
        /// Runs the action under the node manager's lock, so callers can act on nodes inside that
        /// lock.
        /// </summary>
        public void ExecuteInLock(Action action)
        {
            if (!(action is not null)) { throw new ArgumentNullException("action", "[NullGuard] action is null."); }
            _manager.ExecuteInLock(action);
        }

        /// <summary>
        /// Swaps in a new token source atomically and cancels and disposes the old one, so a reload
        /// still running for an earlier call is cancelled; the new reload runs fire-and-forget.
        /// </summary>
        public void LoadSchedule(ScheduledBackupItem backupItem)
        {
            if (!(backupItem is not null)) { throw new ArgumentNullException("backupItem", "[NullGuard] backupItem is null."); }
            SelectedBackup = backupItem;
            var newCts = new CancellationTokenSource();
            var oldCts = Interlocked.Exchange(ref _cts, newCts);
            oldCts?.Cancel();
            oldCts?.Dispose();
            ReloadSelectedBackup(_cts).InBackground();
            // Clearing the suspension opens the event filters in WireEvents for the newly selected
            // backup.
            LoadSuspended = false;
        }

        /// <summary>
        /// Does nothing when no upload record exists for the id; otherwise it records a metric and
        /// resets the skipped record to waiting, stamped with the current time.
        /// </summary>
        private void AddSkippedRecordsToQueue(long backupId)
        {
            var record = _db.GetUploadRecordByBackupId(backupId);
            if (record == null) { return; }
            App.AddBusinessMetric(BusinessMetrics.ReAddSkippedRecordsToQueue, 1);
            _db.ResetSkippedUploadRecordToWaiting(record, DateTimeOffset.Now);
        }

        /// <summary>
        /// Every subscription is added to one CompositeDisposable, which the constructor keeps in
        /// _scope and Dispose releases together; handlers run on the task pool except multipart
        /// progress, which runs on the main thread.
        /// </summary>
        private IDisposable WireEvents(
            ISchedulers schedulers,
            IObservable<ICloudDriveEvent> events,
            IObservable<IPerformanceEvent> perfEvents,
            IObservable<IBackupEvent> backupEvents)
        {
            var scope = new CompositeDisposable();
            perfEvents
                .Where(_ => !LoadSuspended)
                .OfType<FileTransferProgressEvent>()
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(ApplyProgressEvent).WithScope(scope);
            // A requery for the selected schedule reloads it through LoadSchedule, which cancels
            // any reload already running.
            backupEvents
                .Where(_ => !LoadSuspended && _selectedBackup != null)
                .OfType<BackupRequerySuggested>()
                .Where(e => e.ScheduleId == _selectedBackup.ScheduleId)
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(e => { LoadSchedule(_selectedBackup); }).WithScope(scope);
            // Record changes for the selected schedule are applied incrementally instead of
            // rebuilding the whole tree.
            backupEvents
                .Where(_ => !LoadSuspended && _selectedBackup != null)
                .OfType<BackupRecordsChanged>()
                .Where(e => e.ScheduleId == _selectedBackup.ScheduleId)
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(e => { ApplyRecordsChanged(e); }).WithScope(scope);
            this.ObservableForProperty(x => x.DisplayMode, skipInitial: true)
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(x => ApplyDisplayMode()).WithScope(scope);
            this.ObservableForProperty(x => x.DisplayFilter, skipInitial: true)
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(x => App.AddBusinessMetric(BusinessMetrics.StatusFilter, 1, x.Value.ToString())).WithScope(scope);
            // Only a switch to true clears the nodes; clearing the flag loads nothing by itself.
            this.ObservableForProperty(x => x.LoadSuspended, skipInitial: true)
                .Where(p => p.Value)
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(_ => ClearNodes()).WithScope(scope);
            // ErrorCount and ErrorBannerMessage are computed properties, so a change in the
            // selected backup's failed count has to re-raise their notifications.
            this.ObservableForPropertyValue(x => x.SelectedBackup.State.Stats.FailedCount)
                .ObserveOn(schedulers.TaskpoolScheduler)
                .Subscribe(_ => { RaisePropertyChanged(nameof(ErrorCount)); RaisePropertyChanged(nameof(ErrorBannerMessage)); }).WithScope(scope);
            events
                .Where(_ => !LoadSuspended)
                .OfType<MultipartUploadPartCompletedEvent>()
                .ObserveOn(schedulers.MainThreadScheduler)
                .Subscribe(UpdateMultipartUploadProgressAndRemainingTime).WithScope(scope);
            return scope;
        }

        /// <summary>
        /// Rebuilds the node tree for SelectedBackup on the thread pool, then shows it in the
        /// effective display mode; the cast to BaseDatabase requires the injected auto-save
        /// database to be one.
        /// </summary>
        private async Task ReloadSelectedBackup(CancellationTokenSource cts)
        {
            try
            {
                IsLoading = true;
                await Task.Run(() =>
                    {
                        IEnumerable<AutoSaveItem> items = null;
                        // The record query is issued while holding the database write-connection
                        // lock, named after this type and the interface.
                        using (((BaseDatabase)_autoSaveDatabase).GetWriteConnectionLock(GetType().Name + "." + nameof(IAutoSaveDatabase)))
                        {
                            items = _autoSaveDatabase.GetRecordsForScheduleId(SelectedBackup.ScheduleId).Select(r => new AutoSaveItem(r));
                        }
                        // The token lets a newer LoadSchedule call stop this rebuild.
                        _manager.Rebuild(items, cts.Token);
                    })
                    .ConfigureAwait(continueOnCapturedContext: false);
                // The drive window view model is resolved from the Splat locator once and cached
                // in the field.
                _driveWindowViewModel = _driveWindowViewModel ?? Locator.Current.GetService<DriveWindowViewModel>();
                // With simplification on and the mode set to List, the command switches to
                // DrillDown, saves it, and its DisplayMode subscription applies the mode. With
                // simplification off, or the mode already DrillDown, the mode is applied directly.
                if (_driveWindowViewModel.EnableCXUploadSimplification && DisplayMode != BackupItemsDisplayMode.DrillDown)
                {
                    ChangeDisplayModeCommand.Execute(BackupItemsDisplayMode.DrillDown);
                }
                else if (!_driveWindowViewModel.EnableCXUploadSimplification || DisplayMode == BackupItemsDisplayMode.DrillDown)
                {
                    ApplyDisplayMode();
                }
                IsLoading = false;
            }
            catch (ObjectDisposedException)
            {
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// A null node or the node already shown is ignored; otherwise the view shows that node's
        /// children.
        /// </summary>
        private void Navigate([CanBeNull] AutoSaveFolderNode node)
        {
            if (node == null || SelectedNode == node) { return; }
            SelectedNode = node;
            DisplayNodes = node.Children;
        }

        /// <summary>
        /// List clears the selected folder and shows the manager's flat list; DrillDown goes to the
        /// root node, which Navigate skips if the root is already selected. A business metric is
        /// recorded for every mode.
        /// </summary>
        private void ApplyDisplayMode()
        {
            var displayMode = DisplayMode;
            switch (displayMode)
            {
                case BackupItemsDisplayMode.List:
                    _healthMetricService.AddHealthMetric(HealthMetrics.BackupTab.FlatList);
                    SelectedNode = null;
                    DisplayNodes = _manager.AutoSaveNodeList;
                    break;
                case BackupItemsDisplayMode.DrillDown:
                    _healthMetricService.AddHealthMetric(HealthMetrics.BackupTab.DrillDown);
                    Navigate(_manager.AutoSaveItemRootNode);
                    break;
            }
            App.AddBusinessMetric(BusinessMetrics.SplitViewDisplayMode, 1, DisplayMode.ToString());
        }

        private void ApplyProgressEvent(FileTransferProgressEvent progressEvent)
        {
            // Events already subscribed, or for transfers under 1024 bytes, are skipped.
            if (progressEvent.Subscribed || progressEvent.TotalBytes < 1024) { return; }
            // The first processing file node with a positive size whose full path equals the
            // event's path receives the progress; if none matches, the event is dropped.
            var properNode = _manager.GetProcessingFileNodes().FirstOrDefault(n => (n.Item?.SizeBytes ?? 0) > 0 && n.Item.FullPath == progressEvent.FilePath);
            properNode?.Item?.SubscribeForProgress(progressEvent);
        }

        private void ApplyRecordsChanged(BackupRecordsChanged e)
        {
            // Records retried for deferred uploads or content-type filtering are left out of both
            // commits and deletes.
            var items = e.Records.Where(r => r.RetryReason != RetryReason.DeferredUploads && r.RetryReason != RetryReason.ContentTypeFiltered);
            switch (e.ChangeType)
            {
                case RecordChangeType.Commit:
                    _manager.PutItems(items.Select(r => new AutoSaveItem(r)));
                    break;
                case RecordChangeType.Delete:
                    _manager.RemoveRecords(items);
                    break;
                default:
                    // Any change type other than Commit or Delete throws.
                    throw new InvalidOperationException($"Unhandled {nameof(RecordChangeType)} value of '{e.ChangeType}'");
            }
        }

        /// <summary>
        /// Uses the same matching rule as ApplyProgressEvent and returns null when no processing
        /// node with a positive size has this path.
        /// </summary>
        protected override RecordItem GetRecordItem(string filePath)
        {
            return _manager.GetProcessingFileNodes().FirstOrDefault(n => (n.Item?.SizeBytes ?? 0) > 0 && n.Item?.FullPath == filePath)?.Item;
        }

        private void EmitDisplayModeSwitchMetrics()
        {
            // Any mode other than List is reported as a DrillDown metric.
            var displayMode = DisplayMode == BackupItemsDisplayMode.List ? HealthMetrics.BackupTab.FlatList : HealthMetrics.BackupTab.DrillDown;
            _healthMetricService.AddHealthMetric(displayMode);
        }

        /// <summary>
        /// Empties the node manager and the base class dictionary, then clears the displayed
        /// collection through the DisplayNodes setter.
        /// </summary>
        private void ClearNodes()
        {
            _manager.Clear();
            ClearDictionary();
            DisplayNodes = null;
        }

        protected override void Dispose(bool disposing)
        {
            // Subscriptions are disposed before clearing, so event handlers stop modifying nodes
            // once they are cleared.
            _scope.Dispose();
            ClearNodes();
            base.Dispose(disposing);
        }
    }
}
