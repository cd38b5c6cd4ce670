using System;
using Amazon.CloudDrive.Diagnostics;
using Amazon.CloudDrive.Services.Events.EventHandlers;
using Amazon.CloudDrive.Services.FileSystem;
using Amazon.CloudDrive.UI.Intents;
using NullGuard;

namespace Amazon.CloudDrive.UI.IntentHandlers
{
    /// <summary>
    /// Opens the folder of the intent in the file browser (Finder) and records the intent's metric. A path that does not exist does nothing.
    /// </summary>
    public class ShowFolderIntentHandler : IntentEventHandler<ShowFolderIntent>
    {
        [AllowNull] private readonly IFileSystem _fileSystem;

        public ShowFolderIntentHandler([AllowNull] IFileSystem fileSystem)
        {
            _fileSystem = fileSystem ?? throw new ArgumentNullException(nameof(fileSystem));
        }

        protected override void Execute(ShowFolderIntent value)
        {
            if (string.IsNullOrEmpty(value.Path))
            {
                return;
            }

            _fileSystem.ViewInFileBrowser(value.Path);
            App.AddBusinessMetric(value.Metric, 1);
        }
    }
}
