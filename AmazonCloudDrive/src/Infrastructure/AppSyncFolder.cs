/*
 * Ties a sync folder to macOS: it gives the folder a custom Finder icon, pins it to Finder's
 * sidebar favorites through the shared file list API, and watches the file system for changes to
 * it. Two watchers run side by side, one on the folder and one on its parent, and both feed a
 * single subject that is published as Changed. Only events on the folder path itself and deletion
 * of the parent pass the filters, so subscribers hear about the folder being changed or removed
 * rather than about its contents. StartWatchingForChanges can be called repeatedly, because it
 * first tears down whatever watchers exist.
 */
using System;
using System.Reactive.Subjects;
using AppKit;
using Foundation;
using Serilog;
using Amazon.CloudDrive;
using Amazon.CloudDrive.Services;
using Amazon.CloudDrive.Services.CloudDrive;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.Services.FilesSync;
using System.Collections.Generic;
using System.IO;
using System.Reactive;
using System.Reactive.Linq;

namespace Amazon.CloudDrive.Infrastructure
{
    public class AppSyncFolder : BaseAppSyncFolder
    {
        private readonly ILogger _logger;
        private readonly IObservableFileSystemWatcherFactory _observableFileSystemWatcherFactory;
        /// <summary>
        /// Created once in the constructor and never replaced, so subscribers to Changed keep
        /// receiving events across watcher restarts.
        /// </summary>
        private readonly Subject<FileSystemEvent> _changedSubject;
        private IObservableFileSystemWatcher _observableFileSystemWatcher;
        private IObservableFileSystemWatcher _observableParentFileSystemWatcher;
        private IDisposable _fileSystemChangesSubscription;
        private IDisposable _parentFileSystemChangesSubscription;

        public AppSyncFolder(ICustomerInfo customerInfo, ICustomerSettings customerSettings,
            Mutable<IFilesSyncDatabase> filesSyncDatabase, INodeService nodeService,
            IExtendedFileAttributes extendedFileAttributes, IFilesSyncMetadata fileSyncMetadata, ILogger logger,
            IFileSystem fileSystem,
            IObservableFileSystemWatcherFactory observableFileSystemWatcherFactory, IAppInfo appInfo) : base(
            customerInfo, customerSettings, filesSyncDatabase, nodeService, extendedFileAttributes, fileSyncMetadata,
            logger, fileSystem, appInfo)
        {
            _logger = logger;
            _observableFileSystemWatcherFactory = observableFileSystemWatcherFactory;
            _changedSubject = new Subject<FileSystemEvent>();
        }

        public override IReadOnlyCollection<string> InvalidPaths => FileSystem.RestrictedUserPaths;

        public override IObservable<FileSystemEvent> Changed => _changedSubject;

        public override bool SetBrandedIcon()
        {
            try
            {
                // Loads the icon by name from the app's resources and applies it to Path; a
                // failure is logged and reported as false instead of thrown.
                var icon = NSImage.ImageNamed("AD_Folder_Yosemite.icns");
                var result = NSWorkspace.SharedWorkspace.SetIconforFile(icon, Path, NSWorkspaceIconCreationOptions.NSExcludeQuickDrawElements);

                return result;
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "Failed to set icon on sync folder.");
            }
            return false;
        }

        public override bool RemoveBrandedIcon()
        {
            // Reports success without changing the folder's icon.
            return true;
        }

        public override bool AddSyncFolderToFavorites()
        {
            if (string.IsNullOrEmpty(Path))
            {
                // An empty or null Path returns false before any shared list is created.
                return false;
            }

            var url = NSUrl.FromFilename(Path);

            return AddPathToSidebarFavorites(url);
        }

        private bool AddPathToSidebarFavorites(NSUrl url)
        {
            var result = false;

            var list = IntPtr.Zero;
            var item = IntPtr.Zero;

            try
            {
                list = SharedFileList.LSSharedFileListCreate(IntPtr.Zero, SharedFileList.SharedFileListIdentifier, IntPtr.Zero);
                // Skipping the insert when the URL is already listed keeps repeated calls from
                // adding duplicate sidebar entries; the method still returns true in that case.
                if (!SharedFileList.DoesItemExistForURL(list, url))
                {
                    // The item reference returned here is released in the finally block once the
                    // insert is done.
                    item = SharedFileList.LSSharedFileListInsertItemURL(list, SharedFileList.SharedFileListFirstItemPointer, IntPtr.Zero, IntPtr.Zero, url.Handle, IntPtr.Zero, IntPtr.Zero);
                }
                result = true;
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex, "Failed to add {0} to Finder's sidebar", url.Path);
            }
            finally
            {
                // CFRelease must not be given NULL: the list is released only when it was created.
                if (list != IntPtr.Zero)
                {
                    SharedFileList.CFRelease(list);
                }
                if (item != IntPtr.Zero)
                {
                    SharedFileList.CFRelease(item);
                }
            }

            return result;
        }

        public override bool RemoveSyncFolderFromFavorites()
        {
            return false;
        }

        private bool RemovePathFromSidebarFavorites(NSUrl url)
        {
            var result = false;

            var list = IntPtr.Zero;

            try
            {
                list = SharedFileList.LSSharedFileListCreate(IntPtr.Zero, SharedFileList.SharedFileListIdentifier, IntPtr.Zero);
                result = SharedFileList.RemoveItemForURL(list, url);
            }
            catch (Exception ex)
            {
                App.Logger.Error(ex, "Failed to remove {0} from Finder's sidebar", url.Path);
            }
            finally
            {
                SharedFileList.CFRelease(list);
            }

            return result;
        }

        public override void StartWatchingForChanges()
        {
            // Tearing down first means a second call, including the restart from the Errored
            // handler, replaces both watchers instead of stacking new subscriptions on old ones.
            StopWatchingForChanges();

            _observableFileSystemWatcher = _observableFileSystemWatcherFactory.CreateWatcher(Path);
            _fileSystemChangesSubscription = _observableFileSystemWatcher.Changed.Subscribe(OnFileSystemEvent);
            // On a watcher error the whole setup is rebuilt by re-entering this method.
            _observableFileSystemWatcher.Errored.Subscribe(_ => StartWatchingForChanges());

            // The parent watcher is optional: if Path has no parent, as with "/", GetParent
            // returns null and FullName throws; the error is logged and the folder watcher stays
            // active.
            try
            {
                var parent = Directory.GetParent(Path);
                _observableParentFileSystemWatcher = _observableFileSystemWatcherFactory.CreateWatcher(parent.FullName);
                _parentFileSystemChangesSubscription = _observableParentFileSystemWatcher.Changed.Subscribe(OnParentFileSystemEvent);
            }
            catch(Exception ex)
            {
                App.Logger.Error(ex, "Failed to create file system watcher to parent folder for {0} ", Path);
            }

        }

        public override void StopWatchingForChanges()
        {
            _fileSystemChangesSubscription?.Dispose();
            _observableFileSystemWatcher?.Dispose();
            _parentFileSystemChangesSubscription?.Dispose();
            _observableParentFileSystemWatcher?.Dispose();
            _observableFileSystemWatcher = null;
        }

        private void OnFileSystemEvent(FileSystemEvent fileSystemEvent)
        {
            // Only events whose FullPath is exactly the same string as Path are forwarded; events
            // for files inside the folder are dropped.
            if (fileSystemEvent.FullPath == Path)
                _changedSubject.OnNext(fileSystemEvent);
        }

        private void OnParentFileSystemEvent(FileSystemEvent fileSystemEvent)
        {
            // The parent is recomputed from Path on each event; a deletion of that parent
            // directory is forwarded because the sync folder disappears with it, while other
            // parent-level events, such as changes to sibling folders, are ignored.
            var parentPath = Directory.GetParent(Path).FullName;
            if (fileSystemEvent.FullPath == parentPath && fileSystemEvent.ChangeType == ChangeType.Delete)
                _changedSubject.OnNext(fileSystemEvent);
        }
    }
}
