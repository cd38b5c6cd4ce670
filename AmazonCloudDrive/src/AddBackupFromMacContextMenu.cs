using System;
using System.Linq;
using AppKit;
using Foundation;
using JetBrains.Annotations;
using Serilog;
using Serilog.Events;

namespace Amazon.CloudDrive
{
    /// <summary>
    /// The custom class which is used to implement the Appex Added Prefs Pane Services.
    /// This class should be added in the appex Plist file with the value of this class as the NSServices paramater and the Selector
    /// Method which is to be manually added in the method while set weirdly in the Plist file.
    /// </summary>
    [UsedImplicitly]
    public class AddBackupFromMacContextMenu : NSObject
    {
        /// <summary>
        /// Uniform type identifier for a file URL; the selection is read only when the pasteboard
        /// offers this type.
        /// </summary>
        private const string PasteboardUrlProperty = "public.file-url";

        private readonly Services.IHealthMetricService _healthMetricsService;
        private readonly Helpers.IContextMenuPaths _contextMenuPaths;
        private readonly Serilog.ILogger _logger;

        /// <exception cref="ArgumentNullException">Thrown when <paramref name="healthMetricService"/> is null.</exception>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="logger"/> is null.</exception>
        /// <exception cref="ArgumentNullException">Thrown when <paramref name="contextMenuPaths"/> is null.</exception>
        public AddBackupFromMacContextMenu(
            Services.IHealthMetricService healthMetricService,
            Serilog.ILogger logger,
            Helpers.IContextMenuPaths contextMenuPaths)
        {
            if (healthMetricService is null)
            {
                throw new ArgumentNullException(nameof(healthMetricService));
            }

            if (logger is null)
            {
                throw new ArgumentNullException(nameof(logger));
            }

            if (contextMenuPaths is null)
            {
                throw new ArgumentNullException(nameof(contextMenuPaths));
            }

            _healthMetricsService = healthMetricService;
            _contextMenuPaths = contextMenuPaths;
            _logger = logger;
        }

        /// <summary>
        /// The method stated as the Selector in the NSServices Plist file.
        /// The pboard is the pasteboard which includes the selected file urls which is taken from the Plist parameter of NSFilenamesType.
        /// </summary>
        [Export("addBackupFromMacContextMenu:userData:error:")]
        public void AddBackup(NSPasteboard pboard, NSString userData, ref nint error)
        {
            // Null arguments throw before the try block and reach the caller. Every later failure
            // is logged and swallowed, and error is left unchanged.
            if (pboard is null)
            {
                throw new ArgumentNullException(nameof(pboard));
            }

            if (userData is null)
            {
                throw new ArgumentNullException(nameof(userData));
            }

            try
            {
                if (pboard.Types.Contains(PasteboardUrlProperty))
                {
                    //Reads multiple file and folder path integer starting from zero.
                    var filePath = pboard.GetPropertyListForType(NSPasteboard.NSFilenamesType) as NSArray;
                    // If the filenames entry is missing or is not an array, this throws and the
                    // catch below logs it.
                    var fileOrFolderCount = filePath!.Count;
                    // Records the number of all selected items, including any that are skipped
                    // below as empty.
                    _healthMetricsService.AddHealthMetric(
                        HealthMetrics.ContextMenu.FoldersSelected,
                        (long)fileOrFolderCount);
                    for (uint i = 0; i < fileOrFolderCount; i++)
                    {
                        var path = CoreFoundation.CFString.FromHandle(filePath.ValueAt(i));

                        // Empty entries are skipped and never added as paths.
                        if (!string.IsNullOrEmpty(path))
                        {
                            _logger.Information("Saving folder selected in Finder: " + path + " for backup");
                            _contextMenuPaths.AddPath(path);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Only the exception message is logged, without the stack trace.
                App.Logger.Error(ex.Message);
            }
        }
    }
}
