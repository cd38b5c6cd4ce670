/*
 * View model for one backup source folder: it holds the folder's type, name and path, whether it
 * is available and selected, and a file count shown as text. The first constructor asks the folder
 * manager for availability, name and path, and preselects the folder only when it is available.
 * The second constructor takes an explicit path, derives the name from it, and leaves Available
 * and Selected at false. FileCount starts as a placeholder string until UpdateFileCount replaces
 * it with a formatted count. Property setters go through ReactiveUI's RaiseAndSetIfChanged, so
 * bound views see each change.
 */
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Helpers;
using Amazon.CloudDrive.UI.DriveWindow.DesktopBackup;
using Amazon.CloudDrive.UI.Helpers;
using ReactiveUI;
using System;
using System.Threading;
using System.Threading.Tasks;
using Strings = Amazon.CloudDrive.Resources.Strings;

namespace Amazon.CloudDrive.UI.DriveWindow.DesktopBackupLegacyViews
{
    public class DefaultFolderViewModel : ReactiveLiteObject
    {
        private readonly IFolderManager _folderManager;
        private string _fileCount;
        private bool _available;
        private bool _loading;
        private bool _selected;

        public DefaultFolderViewModel(IFolderManager folderManager, FolderType folderType)
        {
            if (!(folderManager is not null)) { throw new ArgumentNullException("folderManager", "[NullGuard] folderManager is null."); }
            _folderManager = folderManager;
            FolderType = folderType;
            Available = _folderManager.IsFolderAvailable(folderType);
            Name = _folderManager.GetFolderName(folderType);
            Path = _folderManager.GetFolderPath(folderType);
            // An unavailable folder starts unselected; the user can still change Selected later
            // through its public setter.
            Selected = Available;
            FileCount = Strings.clouddrive_desktop_statuswindow_emptycolumnstring;
        }

        public DefaultFolderViewModel(IFolderManager folderManager, FolderType folderType, string path)
        {
            if (!(folderManager is not null)) { throw new ArgumentNullException("folderManager", "[NullGuard] folderManager is null."); }
            if (!(path is not null)) { throw new ArgumentNullException("path", "[NullGuard] path is null."); }
            _folderManager = folderManager;
            FolderType = folderType;
            Path = path;
            // The display name comes from the given path rather than the folder manager, unlike
            // the first constructor.
            Name = PathEx.GetFileName(path);
            FileCount = Strings.clouddrive_desktop_statuswindow_emptycolumnstring;
        }

        public FolderType FolderType { get; }
        public string Path { get; }
        public string Name { get; }

        public bool Available
        {
            get { return _available; }
            private set { this.RaiseAndSetIfChanged(ref _available, value); }
        }

        public bool Loading
        {
            get { return _loading; }
            private set { this.RaiseAndSetIfChanged(ref _loading, value); }
        }

        public string FileCount
        {
            get { return _fileCount; }
            private set { this.RaiseAndSetIfChanged(ref _fileCount, value); }
        }

        public bool Selected
        {
            get { return _selected; }
            set { this.RaiseAndSetIfChanged(ref _selected, value); }
        }

        /// <summary>
        /// The icon is fetched from the folder manager on every read and is not cached.
        /// </summary>
        public object FolderIcon => _folderManager.GetIcon(FolderType);

        public async Task UpdateFileCount(CancellationToken cancellationToken)
        {
            Loading = true;
            // The count runs on the thread pool with the same token passed to the calculation, and
            // ConfigureAwait(false) means the property updates below may run off the calling
            // context.
            var fileCount = await Task.Run(() => _folderManager.CalculateFileCount(FolderType, cancellationToken), cancellationToken).ConfigureAwait(false);
            Loading = false;

            // A negative count or a cancelled token leaves FileCount at its previous text, usually
            // the placeholder, while Loading has already been cleared.
            if (fileCount < 0 || cancellationToken.IsCancellationRequested) { return; }

            // Only a count of exactly 1 uses the singular template; for example 0 and 5 both use
            // the plural template with the number filled in.
            var template = fileCount == 1 ? Strings.clouddrive_desktop_onboarding_setupautosave_select_one_item
                : Strings.clouddrive_desktop_onboarding_setupautosave_select_items_count;
            FileCount = string.Format(template, fileCount);
        }
    }
}
