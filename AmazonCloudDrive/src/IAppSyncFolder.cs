/*
 * Describes the local sync folder: its status, path and invalid paths, path membership checks,
 * drive and customer validation, asynchronous creation, branded icon handling and favorites
 * removal. Changed streams file system events alongside explicit start-watching and stop-watching
 * calls. Create accepts a null path.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace Amazon.CloudDrive
{
    public interface IAppSyncFolder
    {
        Services.FilesSync.SyncStatus Status { get; }

        string Path { get; }

        IReadOnlyCollection<string> InvalidPaths { get; }

        bool IsSyncFolder(string path);

        bool IsInSyncFolder(string path);

        bool ValidateDrive(string path);

        bool ValidateCustomer(string path);

        Task<bool> Create([CanBeNull] string path);

        bool ExistsAndValid();

        bool Exists();

        bool BelongsToAuthenticatedCustomer();

        bool SetBrandedIcon();
        
        bool RemoveBrandedIcon();

        IObservable<Services.FileSystemEvent> Changed { get; }

        void StartWatchingForChanges();

        void StopWatchingForChanges();

        bool RemoveSyncFolderFromFavorites();
    }
}
