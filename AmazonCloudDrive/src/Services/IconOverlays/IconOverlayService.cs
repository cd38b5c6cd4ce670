/*
 * Copies each synced item's status into a Core Data store in a shared app-group container, so a
 * Finder Sync extension can draw icon overlays, and tells that extension about changes through
 * distributed notifications. Initialize has to run first. It rebuilds the store from an empty
 * directory, enables the extension on first run, loads every sync record, and only once that first
 * save completes subscribes to per-item status changes and bulk folder updates. Both of those
 * handlers run under one lock and change the store only when a stored status code differs.
 * Separately, the constructor tracks the global worker state and posts pause or resume
 * notifications.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using AppKit;
using Autofac;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.Infrastructure.State.Workers;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.FilesSync;
using Amazon.CloudDrive.Services.FilesSync.Events;
using Amazon.CloudDrive.Services.FilesSync.Model;
using Amazon.CloudDrive.UI.Helpers;
using Amazon.CloudDrive.UI;
using CoreData;
using Foundation;
using JetBrains.Annotations;

namespace Amazon.CloudDrive.Services.IconOverlays
{
    public class IconOverlayService : IIconOverlayService
    {
        // User Defaults Keys
        private static readonly NSString SyncFolderUserDefaultsKey = new NSString("SyncFolder");
        private static readonly NSString ExtensionEnabledUserDefaultsKey = new NSString("ExtensionEnabled");

        // Notification Card Dictionary Key
        private static readonly NSString BulkFolderStatusChangedDictionaryKey = new NSString("FoldersChanged");

        // Finder Sync Extension File Statuses
        private static NSNumber FileStatusSynced = new NSNumber(0);
        /// <summary>
        /// These codes (0 to 3) are what the store holds for each path. GetStatus maps them back,
        /// and the syncing code reads back as Processing.
        /// </summary>
        private static NSNumber FileStatusSyncing = new NSNumber(1);
        private static NSNumber FileStatusErrored = new NSNumber(2);
        private static NSNumber FileStatusIgnored = new NSNumber(3);

        private readonly IAppSyncFolder _appSyncFolder;
        private readonly IFilesSyncDatabase _syncDatabase;
        /// <summary>
        /// Only FolderStatusBulkUpdateEvent items are taken from the shared event stream. Each one
        /// triggers a full folder rescan once Initialize has subscribed.
        /// </summary>
        private readonly IObservable<ICloudDriveEvent> _folderStatusBulkUpdateEvent;
        private readonly ISchedulers _schedulers;
        private readonly IAppStatus _appStatus;
        private readonly NSUserDefaults _userDefaults;
        private readonly NSDistributedNotificationCenter _notificationCenter;

        /// <summary>
        /// Assigned in SetupCoreDataStack and null until Initialize runs. Fetches, inserts and
        /// saves all go through it.
        /// </summary>
        private CoreDataHelper _coreDataHelper;
        /// <summary>
        /// The "File" entity description. AddCoreDataManagedObject needs it, and it is set in
        /// Initialize after the helper exists.
        /// </summary>
        private NSEntityDescription _coreDataEntity;

        private const string AppGroupSuiteName = "group.com.amazon.clouddrive.mac";
        private const string ExtensionBundleId = "com.amazon.clouddrive.mac.findersync.extension";
        private const string PluginResourcePath = "com.amazon.clouddrive.mac.findersync.appex/Contents/Resources/";
        private const string CoreDataModelName = "IconOverlayStatus";
        private const string IconOverlayStatusEntityName = "File";

        private const string SyncFolderChangedNotification = "SyncFolderChangedNotification";
        private const string FileStatusChangedNotification = "FileStatusChangedNotification";
        private const string BulkFolderStatusChangedNotification = "BulkFolderStatusChangedNotification";
        private const string PauseIconOverlaysNotification = "PauseIconOverlaysNotification";
        private const string ResumeIconOverlaysNotification = "ResumeIconOverlaysNotification";

        private CompositeDisposable _scope;

        /// <summary>
        /// The last pause state that was posted. It starts false, so a first non-paused state posts
        /// nothing, while a first Paused state posts the pause notification.
        /// </summary>
        private bool _isIconOverlaysPaused;

        /// <summary>
        /// Held around OnSyncStatusChanged and OnFolderStatusBulkUpdate in the subscriptions made
        /// by Initialize, so one handler's fetch-compare-save steps do not interleave with the
        /// other's.
        /// </summary>
        private readonly object _coreDataUpdateLock = new object();

        public IconOverlayService([NotNull] IAppSyncFolder appSyncFolder,
                                  [NotNull] IFilesSyncDatabase syncDatabase,
                                  [NotNull] IObservable<ICloudDriveEvent> events,
                                  [NotNull] IAppStatus appStatus,
                                  [NotNull] ISchedulers schedulers)
        {
            _appSyncFolder = appSyncFolder;
            _syncDatabase = syncDatabase;
            _folderStatusBulkUpdateEvent = events.OfType<FolderStatusBulkUpdateEvent>();
            _schedulers = schedulers;
            _appStatus = appStatus;
            _notificationCenter = NSDistributedNotificationCenter.DefaultCenter;
            _scope = new CompositeDisposable();

            _userDefaults = new NSUserDefaults(AppGroupSuiteName, NSUserDefaultsType.SuiteName);

            // Pause and resume decisions run on the main thread. The subscription lives in _scope,
            // and the finalizer disposes it.
            _appStatus.WorkersStateMachine
                      .ObservableForPropertyValue(x => x.GlobalState)
                      .ObserveOn(schedulers.MainThreadScheduler)
                      .Subscribe(OnGlobalStateChanged)
                      .WithScope(_scope);
        }

        ~IconOverlayService()
        {
            _scope.Dispose();
        }

        public void Initialize()
        {
            SetupCoreDataStack();
            EnableExtensionForFirstTimeUsers();

            // Setup User Defaults to reinit extension everytime extension is relaunched
            _userDefaults.SetValueForKey(new NSString(_appSyncFolder.Path), SyncFolderUserDefaultsKey);

            // Synchronize returning false is only logged, and initialization carries on.
            if (!_userDefaults.Synchronize())
            {
                App.Logger.Error("Error setting User Defaults for sync folder with path {0}", _appSyncFolder.Path);
            }

            // Sync Folder Core Data Object
            var syncFolderPath = new NSString(_appSyncFolder.Path);
            // The root folder's status comes from the app's notification icon, not from a sync
            // record.
            var syncFolderIconStatus = ConvertToFileStatusForFinderSync(GetRootFolderStatus());

            _coreDataEntity = NSEntityDescription.EntityForName(IconOverlayStatusEntityName, _coreDataHelper.GetManagedObjectContext());

            var managedIconStatus = AddCoreDataManagedObject(syncFolderPath);
            managedIconStatus.Status = syncFolderIconStatus;

            _coreDataHelper.GetManagedObjectContext().InsertObject(managedIconStatus);

            // Load all records into Core Data
            var timer = Stopwatch.StartNew();

            // Records come sorted by local path. A record with no local path gets no row.
            var syncRecords = _syncDatabase.GetAll(orderBy: "local_path asc");

            foreach (FilesSyncRecord syncRecord in syncRecords)
            {
                var fileStatus = ConvertToFileStatusForFinderSync(syncRecord.ReportedStatus);

                if (syncRecord.LocalPath != null)
                {
                    var filePath = new NSString(syncRecord.LocalPath);

                    var managedFileStatus = AddCoreDataManagedObject(filePath);
                    managedFileStatus.Status = fileStatus;

                    _coreDataHelper.GetManagedObjectContext().InsertObject(managedFileStatus);
                }
            }

            // The change subscriptions are made inside the save callback, so per-item and bulk
            // updates are applied only after the full initial load has been saved. The posted
            // SyncFolderChangedNotification prompts the extension to pick up the new store.
            _coreDataHelper.SaveContext((success => {
                App.Logger.Debug("Time taken to load all records into Core Data database is {0} millis", timer.ElapsedMilliseconds);

                // Send notification to each sync folder to resurface the changes
                _notificationCenter.PostNotificationName(SyncFolderChangedNotification, null, null, true);

                // Per-item changes are handled on the task pool. Bulk updates run on whichever
                // thread emits the event.
                _syncDatabase.StatusChanged.ObserveOn(_schedulers.TaskpoolScheduler)
                             .Subscribe(change => { lock (_coreDataUpdateLock) { OnSyncStatusChanged(change); } })
                             .WithScope(_scope);

                _folderStatusBulkUpdateEvent.Subscribe(_ => { lock (_coreDataUpdateLock) { OnFolderStatusBulkUpdate(); } }).WithScope(_scope);
            }));
        }

        /// <summary>
        /// The model (.momd) is loaded from the extension's resources inside the app's built-in
        /// plugins folder. The store file sits under the app-group container's Library/Caches. That
        /// directory is created if needed and then emptied, so every launch starts with an empty
        /// store that Initialize refills.
        /// </summary>
        private void SetupCoreDataStack()
        {
            // Setup mandatory core data properties
            var appGroupPath = PathEx.NormalizePathWithTrailingSlash(NSFileManager.DefaultManager.GetContainerUrl(AppGroupSuiteName).Path);
            var pluginsPath = PathEx.NormalizePathWithTrailingSlash(NSBundle.MainBundle.BuiltinPluginsPath);

            var momPath = NSUrl.FromFilename($"{pluginsPath}{PluginResourcePath}{CoreDataModelName}.momd");

            var coreDataPath = $"{appGroupPath}Library{PathEx.DirectorySeparatorString}Caches{PathEx.DirectorySeparatorString}";

            if (!NSFileManager.DefaultManager.FileExists(coreDataPath))
            {
                NSFileManager.DefaultManager.CreateDirectory(coreDataPath, true, (NSFileAttributes)null);
            }

            var migrationPath = NSUrl.FromFilename($"{coreDataPath}IconOverlayStatus.db");
            RemoveAllContentsInDirectory(coreDataPath);

            // Initialize Core Data Helper
            _coreDataHelper = new CoreDataHelper(momPath, migrationPath);
        }

        /// <summary>
        /// Runs only while the ExtensionEnabled default is unset. It launches pluginkit to enable
        /// the extension and blocks until the tool exits. It then stores true, so later launches
        /// skip this step whatever pluginkit did.
        /// </summary>
        private void EnableExtensionForFirstTimeUsers()
        {
            // Check to see if this is the first time user has booted the extension.
            var extensionEnabledNotSet = _userDefaults.ValueForKey(ExtensionEnabledUserDefaultsKey) == null;
            if (!extensionEnabledNotSet)
            {
                return;
            }

            // Enable Extension via command line
            var task = new NSTask();
            task.LaunchPath = "/usr/bin/pluginkit";
            task.Arguments = new[] { "-e", "use", "-i", ExtensionBundleId };
            // Standard output goes to a pipe that is never read, so it is not written to the app's
            // own output.
            task.StandardOutput = new NSPipe();
            task.Launch();
            task.WaitUntilExit();

            _userDefaults.SetValueForKey(NSNumber.FromBoolean(true), ExtensionEnabledUserDefaultsKey);
        }

        /// <summary>
        /// Posts only on a transition. For example, a Running-to-Paused change posts the pause
        /// notification and sets the flag. A repeated Paused posts nothing, and any later
        /// non-Paused state posts the resume notification.
        /// </summary>
        private void OnGlobalStateChanged(AggregatedWorkerState globalWorkerState)
        {
            // Pause or resume the icon overlays
            var shouldPause = globalWorkerState == AggregatedWorkerState.Paused;
            if (_isIconOverlaysPaused == shouldPause)
            {
                return;
            }

            if (shouldPause)
            {
                _notificationCenter.PostNotificationName(PauseIconOverlaysNotification, null, null, true);
            }
            else
            {
                _notificationCenter.PostNotificationName(ResumeIconOverlaysNotification, null, null, true);
            }

            _isIconOverlaysPaused = shouldPause;
        }

        /// <summary>
        /// Entries come back relative to path, so each one is joined to path with a trailing slash
        /// before removal. A failed removal is logged and the loop goes on, and a null enumerator
        /// removes nothing.
        /// </summary>
        private void RemoveAllContentsInDirectory(string path)
        {
            // Remove the files recursively in the structure
            var enumerator = NSFileManager.DefaultManager.GetEnumerator(path);

            NSString file;
            while (enumerator != null && (file = enumerator.NextObject() as NSString) != null)
            {
                var combinedPath = $"{PathEx.NormalizePathWithTrailingSlash(path)}{file}";

                if (!NSFileManager.DefaultManager.Remove(combinedPath, out NSError err))
                {
                    App.Logger.Error("Unable to remove the file {0} with error {1}", combinedPath, err);
                }
            }
        }

        /// <summary>
        /// Waiting and Processing both show as syncing, as does any status not listed, including
        /// None.
        /// </summary>
        private NSNumber ConvertToFileStatusForFinderSync(SyncStatus syncStatus)
        {
            switch (syncStatus)
            {
                case SyncStatus.Synced:
                    return FileStatusSynced;
                case SyncStatus.Waiting:
                case SyncStatus.Processing:
                    return FileStatusSyncing;
                case SyncStatus.Errored:
                    return FileStatusErrored;
                case SyncStatus.Ignored:
                    return FileStatusIgnored;
                default:
                    return FileStatusSyncing;
            }
        }

        /// <summary>
        /// The fetch runs synchronously through PerformAndWait on the context, and then
        /// onCompletion runs on the caller's thread. The callback gets null when the fetch fails or
        /// no row has that path, and only the first matching row is used.
        /// </summary>
        private void FetchDataModel(string path, Action<ManagedIconOverlayStatus> onCompletion)
        {
            var filePath = new NSString(path);

            // Perform Fetch Request to retrieve the items in core data if it exists
            var fetchRequest = new NSFetchRequest(IconOverlayStatusEntityName);
            fetchRequest.Predicate = NSPredicate.FromFormat("path == %@", filePath);
            fetchRequest.ReturnsObjectsAsFaults = false;
            fetchRequest.FetchBatchSize = 1;

            ManagedIconOverlayStatus managedObject = null;

            _coreDataHelper.GetManagedObjectContext().PerformAndWait(() =>
            {
                var result = _coreDataHelper.GetManagedObjectContext().ExecuteFetchRequest(fetchRequest, out NSError error);
                if (result == null)
                {
                    App.Logger.Error("Unable to retreive core data object for path {0} with error {1}", path, error);
                    return;
                }

                if (result.Length == 0)
                {
                    return;
                }

                // The fetched object is wrapped by its native handle, so the Path, Status and
                // ParentPath accessors work on it.
                managedObject = new ManagedIconOverlayStatus(result[0].Handle);
            });

            onCompletion(managedObject);
        }

        /// <summary>
        /// Creates and inserts a row but does not save it. The parent path is the path minus its
        /// last component, so "/a/b/c.txt" gets "/a/b".
        /// </summary>
        private ManagedIconOverlayStatus AddCoreDataManagedObject(NSString path)
        {
            var managedObject = new ManagedIconOverlayStatus(_coreDataEntity, _coreDataHelper.GetManagedObjectContext());
            managedObject.Path = path;
            managedObject.ParentPath = path.DeleteLastPathComponent();

            _coreDataHelper.GetManagedObjectContext().InsertObject(managedObject);

            return managedObject;
        }

        /// <summary>
        /// Rereads every folder record and compares each one's new code with the stored one.
        /// Changed and newly added folders are collected, then saved once, and a single
        /// notification lists their paths under the "FoldersChanged" key. When nothing changed,
        /// nothing is saved or posted.
        /// </summary>
        private void OnFolderStatusBulkUpdate()
        {
            var foldersThatChangedStatus = new NSMutableDictionary();
            var timer = Stopwatch.StartNew();

            var syncRecords = _syncDatabase.GetAll(targetType: TargetType.Folder, orderBy: "local_path asc");

            foreach (FilesSyncRecord syncRecord in syncRecords)
            {
                if (syncRecord.LocalPath == null)
                {
                    continue;
                }

                NSNumber oldStatus = null;
                var path = new NSString(syncRecord.LocalPath);

                FetchDataModel(path, (managedIconOverlayStatus) => {
                    if (managedIconOverlayStatus != null)
                    {
                        oldStatus = managedIconOverlayStatus.Status;
                    }
                    else
                    {
                        managedIconOverlayStatus = AddCoreDataManagedObject(path);
                    }

                    // If the status has changed, then mark it for update
                    var newStatus = ConvertToFileStatusForFinderSync(syncRecord.ReportedStatus);
                    // A missing row always counts as changed. For example, a stored 1 (syncing)
                    // against a reported Synced (0) is updated and listed.
                    if (oldStatus == null || oldStatus.UInt32Value != newStatus.UInt32Value)
                    {
                        managedIconOverlayStatus.Status = newStatus;
                        foldersThatChangedStatus.Add(path, newStatus);
                    }
                });
            }

            if (foldersThatChangedStatus.Count > 0)
            {
                _coreDataHelper.SaveContext((success =>
                {
                    App.Logger.Debug("FinderSync FolderStatusBulkUpdateEvent: Time taken is {0} millis", timer.ElapsedMilliseconds);
                    foreach (var keyValuePair in foldersThatChangedStatus)
                    {
                        App.Logger.Debug("FinderSync Folder: {0} updated with status {1}", keyValuePair.Key, keyValuePair.Value);
                    }

                    _notificationCenter.PostNotificationName(
                        BulkFolderStatusChangedNotification,
                        null,
                        new NSDictionary(
                            BulkFolderStatusChangedDictionaryKey,
                            NSArray.FromObjects(foldersThatChangedStatus.Keys)),
                        true);
                }));
            }
        }

        /// <summary>
        /// The overlay status stored for the path; a path not in the store reads as None.
        /// </summary>
        public SyncStatus GetStatus(string path)
        {
            // Stays None when there is no row, no status, or a code outside the four known ones.
            var status = SyncStatus.None;
            FetchDataModel(path, managedIconOverlayStatus =>
            {
                var code = managedIconOverlayStatus?.Status?.UInt32Value;
                if (code == FileStatusSynced.UInt32Value) status = SyncStatus.Synced;
                else if (code == FileStatusSyncing.UInt32Value) status = SyncStatus.Processing;
                else if (code == FileStatusErrored.UInt32Value) status = SyncStatus.Errored;
                else if (code == FileStatusIgnored.UInt32Value) status = SyncStatus.Ignored;
            });
            return status;
        }

        /// <summary>
        /// Stores the status as a sync status change of that path would.
        /// </summary>
        public void SetStatus(string path, SyncStatus status)
        {
            // Whether the path is a folder is decided by Directory.Exists when this is called.
            OnSyncStatusChanged(new StatusChanged(path, status, Directory.Exists(path)));
        }

        /// <summary>
        /// Creates a row for an unknown path. The sync folder root ignores the reported status and
        /// uses the app-level status instead. A save and a FileStatusChangedNotification carrying
        /// the path follow only when the code is new or differs.
        /// </summary>
        private void OnSyncStatusChanged(StatusChanged statusChange)
        {
            var path = new NSString(statusChange.Path);

            NSNumber oldStatus = null;

            FetchDataModel(path, managedIconOverlayStatus =>
            {
                if (managedIconOverlayStatus != null)
                {
                    oldStatus = managedIconOverlayStatus.Status;
                }
                else
                {
                    managedIconOverlayStatus = AddCoreDataManagedObject(path);
                }

                NSNumber newStatus;

                var isSyncFolder = _appSyncFolder.IsSyncFolder(path);
                if (isSyncFolder)
                {
                    newStatus = ConvertToFileStatusForFinderSync(GetRootFolderStatus());
                }
                else
                {
                    newStatus = ConvertToFileStatusForFinderSync(statusChange.Status);
                }

                // If the status has changed, then mark it for update
                if (oldStatus == null || oldStatus.UInt32Value != newStatus.UInt32Value)
                {
                    managedIconOverlayStatus.Status = newStatus;

                    App.Logger.Debug("FinderSync File: {0} updated with status {1}", path, newStatus);

                    _coreDataHelper.SaveContext(success =>
                    {
                        _notificationCenter.PostNotificationName(FileStatusChangedNotification, path, null, true);
                    });
                }
            });
        }

        private SyncStatus GetRootFolderStatus()
        {
            // Null is passed to GetNotificationMessage, and the result may be null.
            var rootStatus = _appStatus.GetNotificationMessage(null);
            // The message's icon carries the status. With no notification message, or any other
            // icon, SyncStatus.None is used, which shows as syncing.
            return rootStatus?.Icon switch
            {
                NotificationIcon.Synced => SyncStatus.Synced,
                NotificationIcon.Errored => SyncStatus.Errored,
                _ => SyncStatus.None
            };
        }
    }

    /// <summary>
    /// A Core Data object for the "File" entity, whose path, parentPath and status attributes are
    /// read and written by key-value coding under those exact key strings.
    /// </summary>
    public class ManagedIconOverlayStatus : NSManagedObject
    {
        /// <summary>
        /// Wraps an existing native object, as FetchDataModel does for fetched rows.
        /// </summary>
        public ManagedIconOverlayStatus(IntPtr handle) : base(handle)
        {
        }

        /// <summary>
        /// Creates a new object of the given entity inside the given context.
        /// </summary>
        public ManagedIconOverlayStatus([NotNull] NSEntityDescription description, [NotNull] NSManagedObjectContext context) : base(description, context)
        {
        }

        public NSString Path
        {
            get
            {
                return (NSString)ValueForKey(_path);
            }
            set
            {
                SetValueForKey(value, _path);
            }
        }

        public NSNumber Status
        {
            get
            {
                return (NSNumber)ValueForKey(_status);
            }
            set
            {
                SetValueForKey(value, _status);
            }
        }

        public NSString ParentPath
        {
            get
            {
                return (NSString)ValueForKey(_parentPath);
            }
            set
            {
                SetValueForKey(value, _parentPath);
            }
        }

        private static NSString _status = new NSString("status");
        private static NSString _path = new NSString("path");
        private static NSString _parentPath = new NSString("parentPath");
    }
}
