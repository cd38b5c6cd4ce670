/*
 * Controls the main drive window. It is shown with DriveWindowParams through IAsyncWindowService,
 * and reports openings as an observable of bool. It displays toasts, feedback, drag-and-drop
 * overlays, and modal or lite modal view models, and it holds the Screen to start on.
 */
using System;
using System.Reactive.Linq;
using Amazon.CloudDrive.Infrastructure.State;
using Amazon.CloudDrive.Services.ManualUpload;
using Amazon.CloudDrive.Services.Feedback;
using Amazon.CloudDrive.Services.LiteModalWindow;
using Amazon.CloudDrive.Services.ModalWindow;
using ReactiveUI;
using System.Reactive.Concurrency;
using AppKit;
using Amazon.CloudDrive.Diagnostics.Metrics.Minerva;
using Amazon.CloudDrive.Services.Events;
using Amazon.CloudDrive.Services.Events.Models;
using Amazon.CloudDrive.UI.ActivityWindow;
using Amazon.CloudDrive.UI.DriveWindow.DriveMainView;

namespace Amazon.CloudDrive.UI.DriveWindow
{
    public interface IDriveWindowService : IAsyncWindowService<DriveWindowParams>, ICloudNodeProvider
    {
        IObservable<bool> WindowOpened { get; }
        void ShowBackupStartedToast(string message, bool withPrefix = false);
        void ShowGlobalToggleToast(string message);
        void HideSyncBannerAndNavItem();
        void ShowFeedback(FeedbackCampaign campaign);
        /// <summary>
        /// Takes an untyped object, unlike ShowModalWindow and ShowLiteModalWindow, which take
        /// typed view models.
        /// </summary>
        void EnqueueModal(object obj);
        void ShowDragDropScanningOverlay();
        void RemoveDragDropScanningOverlay();
        void ShowLiteModalWindow(ILiteModalViewModel vm);
        void ShowModalWindow(IModalViewModel vm);
        /// <summary>
        /// Both readable and settable; typed as Screen, whose first member None has value 0.
        /// </summary>
        Screen InitialScreen { get; set; }
    }

    /// <summary>
    /// Screen is tagged as a string metric dimension.
    /// </summary>
    [Dimension(MetricType.String)]
    public enum Screen
    {
#pragma warning disable CA1707
        None,
        Backup,
        Restore,
        Sync,
        FolderPicker
    }
}
