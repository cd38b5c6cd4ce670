using System;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    /// <summary>
    /// Shows the intent's path in the file browser (Finder): a folder is opened, a file is selected. A path that does not exist does nothing.
    /// </summary>
    public class ViewOnFileSystemIntentHandler : IntentEventHandler<ViewOnFileSystemIntent>
    {
        [AllowNull] private readonly IFileSystem _fileSystem;

        public ViewOnFileSystemIntentHandler([AllowNull] IFileSystem fileSystem)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        protected override void Execute(ViewOnFileSystemIntent value)
        {
            if (string.IsNullOrEmpty(value.Path))
            {
                return;
            }

            _fileSystem.ViewInFileBrowser(value.Path);
        }
    }
}
