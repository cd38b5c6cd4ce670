/*
 * Manages the local folder that is synced with the cloud drive: choosing it, validating it,
 * setting it up, and reporting its status. The folder path comes from customer settings. Ownership
 * is marked by an extended attribute on the folder that holds the customer id. The sync database
 * keeps a root record whose local path must match that folder. Create ties these together: it
 * makes the directory, tags it, writes the root record and metadata, saves the path and then
 * applies branding and favorites. Icon branding, favorites and change watching are left to
 * platform-specific subclasses.
 */
using Serilog;
using System.IO;

#nullable enable
namespace Amazon.CloudDrive.Infrastructure
{
    using Diagnostics;
    using Helpers;
    using Services;
    using Services.CloudDrive;
    using Services.FilesSync;
    using Services.FilesSync.Model;
    using Services.FileSystem;
    using Services.FileSystem.Model;
    using System;
    using System.Collections.Generic;
    using System.Threading.Tasks;

    public abstract class BaseAppSyncFolder : IAppSyncFolder
    {
        /// <summary>
        /// Name of the extended attribute whose value is the owning customer's id. Create writes
        /// it, CustomerId reads it back, and ArePathOrParentsValidForSync looks for it on the path
        /// and every parent.
        /// </summary>
        public const string AmazonDriveRootAttribute = "com.amazon.drive.sync.root";

        private readonly ICustomerInfo _customerInfo;
        private readonly ICustomerSettings _customerSettings;
        /// <summary>
        /// Each use calls TryInvoke and handles a null result. Status and SyncRecordExists fall
        /// back on null, while ValidateDrive, ValidateCustomer and Create throw
        /// DatabaseCantBeInvokedException.
        /// </summary>
        private readonly Mutable<IFilesSyncDatabase> _filesSyncDatabase;
        private readonly INodeService _nodeService;
        private readonly IExtendedFileAttributes _extendedFileAttributes;
        private readonly IFilesSyncMetadata _fileSyncMetadata;
        private readonly ILogger _logger;
        private readonly IAppInfo _appInfo;

        public abstract IReadOnlyCollection<string> InvalidPaths { get; }

        public abstract bool SetBrandedIcon();
        public abstract bool RemoveBrandedIcon();
        public abstract bool AddSyncFolderToFavorites();

        public abstract IObservable<FileSystemEvent> Changed { get; }

        public abstract void StartWatchingForChanges();
        public abstract void StopWatchingForChanges();

        protected BaseAppSyncFolder(
            ICustomerInfo customerInfo,
            ICustomerSettings customerSettings,
            Mutable<IFilesSyncDatabase> filesSyncDatabase,
            INodeService nodeService,
            IExtendedFileAttributes extendedFileAttributes,
            IFilesSyncMetadata fileSyncMetadata,
            ILogger logger,
            IFileSystem fileSystem,
            IAppInfo appInfo)
        {
            _customerInfo = customerInfo;
            _customerSettings = customerSettings;
            _filesSyncDatabase = filesSyncDatabase;
            _nodeService = nodeService;
            _extendedFileAttributes = extendedFileAttributes;
            _fileSyncMetadata = fileSyncMetadata;
            _logger = logger;
            FileSystem = fileSystem;
            _appInfo = appInfo;
        }

        protected IFileSystem FileSystem { get; }

        /// <summary>
        /// Reads the owner attribute from the current sync folder rather than the logged-in
        /// customer. BelongsToAuthenticatedCustomer compares the two.
        /// </summary>
        public string CustomerId => _extendedFileAttributes.GetAttribute(Path, AmazonDriveRootAttribute);

        public SyncStatus Status
        {
            get
            {
                // Any exception is swallowed, and SyncStatus.None is also returned when the
                // database is unavailable or the folder is missing, so reading status never fails.
                try
                {
                    var filesSyncDatabase = _filesSyncDatabase.TryInvoke();

                    if (filesSyncDatabase != null &&
                        Exists())
                    {
                        return filesSyncDatabase.GetReportedStatus(Path);
                    }
                }
                catch (Exception)
                {
                    //We don't throw or unhandle exceptions here because we want to continue running and we don't want to block the UX
                }

                return SyncStatus.None;
            }
        }

        public string Path => _customerSettings.SyncPath;

        /// <summary>
        /// Exact string equality with no normalization, so the same folder written with a trailing
        /// slash does not match.
        /// </summary>
        public bool IsSyncFolder(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));

            return path == Path;
        }

        public bool IsInSyncFolder(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));

            if (IsSyncFolder(path)) return true;

            // The trailing slash keeps sibling folders out: with Path "C:\Sync", "C:\Sync2\a" does
            // not start with "C:\Sync\" and is rejected, while "C:\Sync\a" is accepted.
            var normalizedPath = Path.NormalizePathWithTrailingSlash();

            return path.StartsWith(normalizedPath);
        }

        /// <summary>
        /// A null path returns false without recording a metric. The database must be reachable
        /// even though the drive check itself does not use it.
        /// </summary>
        public bool ValidateDrive(string? path)
        {
            if (path == null)
            {
                return false;
            }

            var filesSyncDatabase = _filesSyncDatabase.TryInvoke();
            if (filesSyncDatabase == null)
            {
                throw new DatabaseCantBeInvokedException(nameof(IFilesSyncDatabase));
            }

            var result = IsPathValidForSyncPath(path);

            // Only the overall failure is recorded here; IsPathValidForSyncPath has already
            // recorded a health metric naming the specific drive reason.
            if (result == false)
            {
                // Capture Onboarding Metrics - Bad Location
                App.AddBusinessMetric(
                    BusinessMetrics.SyncFolderSelection,
                    1,
                    "BadLocation",
                    null,
                    null,
                    Serilog.Events.LogEventLevel.Information);
            }

            return result;
        }

        /// <summary>
        /// Rejects a path when it or any parent is tagged as the sync root of a different customer,
        /// and records both a health and a business metric for the conflict.
        /// </summary>
        public bool ValidateCustomer(string? path)
        {
            if (path == null)
            {
                return false;
            }

            var filesSyncDatabase = _filesSyncDatabase.TryInvoke();
            if (filesSyncDatabase == null)
            {
                throw new DatabaseCantBeInvokedException(nameof(IFilesSyncDatabase));
            }

            var result = ArePathOrParentsValidForSync(path);

            if (result == false)
            {
                // Capture Onboarding Metrics - Folder Conflict
                App.AddHealthMetric(
                    HealthMetrics.Onboarding.SyncFolderConflict,
                    1,
                    null,
                    Serilog.Events.LogEventLevel.Information);
                App.AddBusinessMetric(
                    BusinessMetrics.SyncFolderSelection,
                    1,
                    "FolderConflict",
                    null,
                    null,
                    Serilog.Events.LogEventLevel.Information);
            }

            return result;
        }

        /// <summary>
        /// Steps run in a fixed order: directory, owner attribute, root record, metadata. The
        /// settings path, branding and favorites are changed only if the first three succeed. The
        /// return value reflects only those three, and branding and favorites affect just the
        /// metric.
        /// </summary>
        public async Task<bool> Create(string path)
        {
            if (path == null) throw new ArgumentNullException(nameof(path));

            var filesSyncDatabase = _filesSyncDatabase.TryInvoke();
            if (filesSyncDatabase == null)
            {
                throw new DatabaseCantBeInvokedException(nameof(IFilesSyncDatabase));
            }

            // The database's stored sync root is preferred; the node service is called only when
            // the database has none.
            var rootNode = filesSyncDatabase.SyncRoot ??
                           await _nodeService.GetRootNode().ConfigureAwait(false);

            var directoryInfo = new DirectoryInfo(path);
            // Despite its name, this flag stays true when the folder already existed and becomes
            // false only when Create makes it. Later it is overwritten with the favorites result.
            var directoryInfoDidNotExist = true;
            if (!directoryInfo.Exists)
            {
                directoryInfo.Create();
                // Refresh updates the cached state of the DirectoryInfo, which is then used to
                // build the root record's file system object.
                directoryInfo.Refresh();
                _logger.Information("{syncFolderPath} was created", path);
                directoryInfoDidNotExist = false;
            }

            var extendedAttributeSucceeded = true;
            var attribute = _extendedFileAttributes.GetAttribute(path, AmazonDriveRootAttribute);
            // The attribute is written only when it differs from the current customer's id, so
            // re-running Create on an already tagged folder skips the write and counts as success.
            if (attribute != _customerInfo.CustomerId)
            {
                extendedAttributeSucceeded =
                    _extendedFileAttributes.SetAttribute(path, AmazonDriveRootAttribute,
                        _customerInfo.CustomerId);
            }

            var syncRootFileSystemRecord = filesSyncDatabase.GetSyncRootFileRecord();
            var syncRootFileSystemRecordCreated = true;
            // The root record is replaced when it is missing or points at another path. The old
            // one is deleted before the new one is saved, so only one root record remains.
            if (syncRootFileSystemRecord == null || syncRootFileSystemRecord.LocalPath != path)
            {
                // Delete the old one first
                if (syncRootFileSystemRecord != null)
                {
                    filesSyncDatabase.DeleteFile(syncRootFileSystemRecord, true);
                }

                // The new root is marked as synced locally and in the cloud while its reported
                // status starts as Processing.
                syncRootFileSystemRecord = new FilesSyncRecord(directoryInfo.CreateFileSystemObject())
                {
                    NodeId = rootNode.NodeId,
                    IsRoot = true,
                    Status = SyncStatus.Synced,
                    ReportedStatus = SyncStatus.Processing,
                    StatusChanged = DateTimeOffset.Now,
                    LastSynced = DateTimeOffset.Now,
                    CloudStatus = CloudStatus.Synced
                };
                syncRootFileSystemRecordCreated = filesSyncDatabase.SaveFile(syncRootFileSystemRecord, rootNode);
            }

            // Metadata is written from the record, whether it is the existing one or the new one,
            // so an unchanged record still gets its path, node id and uuid stored again.
            var hashSetSucceeded = _fileSyncMetadata.Set(syncRootFileSystemRecord.LocalPath, syncRootFileSystemRecord.NodeId, syncRootFileSystemRecord.Uuid, syncRootFileSystemRecord.TargetType);


            var brandingSucceeded = false;
            // Branding and favorites are left out on purpose: a folder whose icon could not be set
            // is still set up and saved as the sync path.
            var operationSuceeded = extendedAttributeSucceeded && hashSetSucceeded && syncRootFileSystemRecordCreated;

            _logger.Write(operationSuceeded ? Serilog.Events.LogEventLevel.Information : Serilog.Events.LogEventLevel.Error,
                          "{syncFolderPath} setup {status}.",
                              path,
                              operationSuceeded ? "succeeded" : "failed");

            if (operationSuceeded)
            {
                // The setting is changed only on success, so Path, and therefore Status and
                // IsInSyncFolder, keep using the old folder when setup fails.
                _customerSettings.SyncPath = path;

                brandingSucceeded = SetBrandedIcon();
                _logger.Write(brandingSucceeded ? Serilog.Events.LogEventLevel.Information : Serilog.Events.LogEventLevel.Error,
                              "{syncFolderPath} branding {status}.",
                                  path,
                                  brandingSucceeded ? "succeeded" : "failed");

                // Favorites are added only for a folder this call created, since the flag is false
                // only in that case.
                if (!directoryInfoDidNotExist)
                {
                    directoryInfoDidNotExist = AddSyncFolderToFavorites();
                    _logger.Write(directoryInfoDidNotExist ? Serilog.Events.LogEventLevel.Information : Serilog.Events.LogEventLevel.Error,
                        "{syncFolderPath} favorites {status}.",
                        path,
                        directoryInfoDidNotExist ? "succeeded" : "failed");
                }
            }

            // Example: setup succeeds but branding fails, so the metric logs "success=False" while
            // Create still returns true.
            var result = extendedAttributeSucceeded && hashSetSucceeded && brandingSucceeded && syncRootFileSystemRecordCreated && directoryInfoDidNotExist;

            // Capture Onboarding Metrics
            App.AddBusinessMetric(
                BusinessMetrics.SyncFolderCreated,
                1,
                $"success={result}",
                null,
                null,
                Serilog.Events.LogEventLevel.Information);

            return operationSuceeded;
        }

        public bool ExistsAndValid()
        {
            // Short-circuits in order, so the database is consulted only for an existing folder
            // owned by the current customer.
            return Exists() && BelongsToAuthenticatedCustomer() && SyncRecordExists();
        }

        public bool Exists()
        {
            try
            {
                // Reading Path can throw CustomerSettingNotProvidedException when no sync path is
                // configured; that case counts as a missing folder.
                return Directory.Exists(Path);
            }
            catch (CustomerSettingNotProvidedException)
            {
                return false;
            }
        }

        public bool BelongsToAuthenticatedCustomer()
        {
            try
            {
                return CustomerId == _customerInfo.CustomerId;
            }
            catch (CustomerSettingNotProvidedException)
            {
                return false;
            }
        }

        private bool SyncRecordExists()
        {
            // The database file is checked on disk first, so a customer without a sync database
            // gets false without opening one.
            var databaseFilePath = System.IO.Path.Combine(_appInfo.DatabaseStoragePath, _customerInfo.GetCustomerDatabaseFileName("sync.db"));
            if (FileSystem.Exists(databaseFilePath) == false)
            {
                return false;
            }

            var filesSyncDatabase = _filesSyncDatabase.TryInvoke();
            if (filesSyncDatabase == null)
            {
                return false;
            }

            var rootFileSystemRecord = filesSyncDatabase.GetSyncRootFileRecord();
            if (rootFileSystemRecord == null)
            {
                // There is no record for the sync folder
                return false;
            }

            // A root record with no local path is repaired by setting the current Path and saving
            // it. The comparison below then returns true for it.
            if (rootFileSystemRecord.LocalPath == null)
            {
                rootFileSystemRecord.SetPath(Path);
                filesSyncDatabase.SaveFile(rootFileSystemRecord, null);
            }
            return rootFileSystemRecord.LocalPath == Path;
        }
        /// <summary>
        /// Checks run in order and stop at the first failure, each with its own health metric. An
        /// unknown drive fails, then a system drive fails unless the folder is under the user path,
        /// then an external, removable or USB drive fails. A folder inside the user profile on the
        /// system drive passes.
        /// </summary>
        private bool IsPathValidForSyncPath(string folderPath)
        {
            var driveDetails = FileSystem.GetDriveDetails(folderPath);

            if (driveDetails == null)
            {
                App.AddHealthMetric(
                    HealthMetrics.Onboarding.InvalidSyncFolderOnUnknownDrive,
                    1,
                    null,
                    Serilog.Events.LogEventLevel.Information);
                return false;
            }

            if (driveDetails.IsSystemDrive &&
               !folderPath.IsPathChildOf(FileSystem.UserPath))
            {
                App.AddHealthMetric(
                    HealthMetrics.Onboarding.InvalidSyncFolderOnSystemDrive,
                    1,
                    null,
                    Serilog.Events.LogEventLevel.Information);
                return false;
            }

            if (driveDetails.IsExternal ||
                driveDetails.IsRemovable ||
                driveDetails.DriveProtocol.Equals(@"USB"))
            {
                App.AddHealthMetric(
                    HealthMetrics.Onboarding.InvalidSyncFolderOnExternalDrive,
                    1,
                    null,
                    Serilog.Events.LogEventLevel.Information);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Walks from the given folder up through each parent until GetParentPath yields null. An
        /// untagged folder, or one tagged with the current customer's id, lets the walk continue.
        /// Any other id rejects the path at once.
        /// </summary>
        private bool ArePathOrParentsValidForSync(string folderPath)
        {
            var pathToCheck = folderPath;
            var customerId = _customerInfo.CustomerId;
            while (pathToCheck != null)
            {
                var attribute = _extendedFileAttributes.GetAttribute(pathToCheck, AmazonDriveRootAttribute);
                if (!string.IsNullOrEmpty(attribute) && attribute != customerId)
                {
                    return false;
                }

                pathToCheck = pathToCheck.GetParentPath();
            }

            return true;
        }

        /// <summary>
        /// Subclasses that add favorites can override this. The base version has nothing to undo
        /// and reports success.
        /// </summary>
        public virtual bool RemoveSyncFolderFromFavorites() => true;
    }
}
