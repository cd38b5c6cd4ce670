/*
 * Base for drag-and-drop options. OnDrop runs the subclass's DoOnDrop on the dropped paths, then
 * publishes a FilesDroppedEvent that carries the path count and the subclass's MetricTagName.
 * Cancellation and any other exception are logged at debug level and swallowed, so the event goes
 * out only when DoOnDrop completes. Subclasses use the protected helpers to start enumeration,
 * show toasts, switch the Drive window screen through an intent event, and show or remove the
 * scanning overlay.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Amazon.CloudDrive.Services.Enumeration;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.UI.DriveWindow;
using Amazon.CloudDrive.UI.Intents;
using Amazon.CloudDrive.Resources;
using Serilog;

namespace Amazon.CloudDrive.Services.DragDrop
{
    public abstract class BaseOption : ReactiveLiteObject, IDragDropOption
    {
        private readonly IEventService _eventService;
        private readonly IDriveWindowService _windowService;
        private readonly IEnumerationService _enumerationService;
        protected readonly IAppSettings _appSettings;

        protected BaseOption(IEnumerationService enumerationService, IEventService eventService, IDriveWindowService windowService, IAppSettings appSettings)
        {
            _eventService = eventService;
            _windowService = windowService;
            _enumerationService = enumerationService;
            _appSettings = appSettings;
        }

        /// <summary>
        /// Callers never see an exception from here; a failed or cancelled drop ends with a debug
        /// log and no FilesDroppedEvent.
        /// </summary>
        public async Task OnDrop(IEnumerable<string> paths)
        {
            try
            {
                await DoOnDrop(paths).ConfigureAwait(false);
                // The count is taken only after DoOnDrop has returned without throwing, e.g. three
                // dropped folders publish a count of 3.
                var pathsCount = paths.Count();
                var filesDroppedEvent = new FilesDroppedEvent(pathsCount, this.MetricTagName);
                _eventService.Publish(filesDroppedEvent);
            }
            catch (TaskCanceledException ex)
            {
                App.Logger.Debug(ex, "The drop operation was cancelled.");
            }
            catch (Exception ex)
            {
                App.Logger.Debug(ex, "The drop operation had an error.");
            }
        }

        /// <summary>
        /// Label passed into every FilesDroppedEvent this option publishes, so the event tells
        /// which option handled the drop.
        /// </summary>
        protected abstract string MetricTagName { get; }

        protected abstract Task DoOnDrop(IEnumerable<string> paths);

        protected async Task EnumerateOneTimeBackup(IEnumerable<string> paths, string destinationNodeId)
        {
            // Enumeration is synchronous to prevent going to the Drive window before items are enumerated and completing the OnDrop.            
            _enumerationService.EnumerateOneTimeBackupUploadPaths(paths, destinationNodeId);
            // The toast text is formatted with the number of dropped paths, e.g. 2 paths fill the
            // placeholder with 2, and it appears only after enumeration has returned.
            _windowService.ShowBackupStartedToast(string.Format(Strings.clouddrive_desktop_hometab_uploadstarted_toast, paths.Count()), false);
        }

        /// <summary>
        /// The result comes straight from the enumeration service's media search over the dropped
        /// paths.
        /// </summary>
        protected async Task<bool> EnumerateSearchForMediaFiles(IEnumerable<string> paths)
        {
            // Enumeration is synchronous to prevent going to the Drive window before items are enumerated and completing the OnDrop.            
            return _enumerationService.EnumerateSearchForMediaFiles(paths);
        }

        /// <summary>
        /// The screen is not changed by a direct window call: a ShowDriveWindowIntent is published,
        /// with the transfer filter fixed to All, for an intent handler to act on.
        /// </summary>
        protected void SetSelectedScreen(Screen screenType, DriveWindowLaunchSource source)
        {
            _eventService.Publish(new ShowDriveWindowIntent(screenType, source, UI.TransferItemFilter.All));
        }

        /// <summary>
        /// Show and Remove map one-to-one onto the window service's overlay calls.
        /// </summary>
        protected void ShowDragDropScanningOverlay()
        {
            _windowService.ShowDragDropScanningOverlay();
        }

        protected void RemoveDragDropScanningOverlay()
        {
            _windowService.RemoveDragDropScanningOverlay();
        }
    }
}
